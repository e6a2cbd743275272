/*
 * Defines the attribute type that the C# compiler places on extension methods.
 */
namespace System.Runtime.CompilerServices
{
    public class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        {
        }
    }
}
