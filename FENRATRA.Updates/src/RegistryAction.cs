/*
 * Lists three kinds of change to an entry: adding, updating or deleting.
 */
namespace FENRATRA.Updates 
{
	public enum RegistryAction
	{
        Add,
        Update,
        Delete 
	}
}
