/*
 * Provides the attribute type that C# extension-method syntax relies on, in this namespace.
 */
namespace System.Runtime.CompilerServices {
    public class ExtensionAttribute : Attribute { }
}
