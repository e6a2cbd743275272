namespace FENRATRA.Items
{
    public enum ItemSetReloadMethod
    {
        /// <summary>
        /// ItemSet will call Fill() any time Read() is called.
        /// </summary>
        SyncReload,

        /// <summary>
        /// ItemSet will call Fill() steadily behind the scenes maintaining small ram usage.
        /// </summary>
        AsyncReload,

        /// <summary>
        /// None is declared last and so is 2. A default-initialised value is SyncReload.
        /// </summary>
        None
    }
}
