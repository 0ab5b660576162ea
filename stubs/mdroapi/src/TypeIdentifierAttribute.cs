// Stands in for the marker the raw-data engine's embedded interop types carry.
// The interop sources mark each type [TypeIdentifier]: in an embedded (NoPIA) copy that attribute makes the
// compiler treat the type as a local copy of a type from the engine's primary interop assembly, so a project that
// references this assembly could not use them (CS1748). Here the types are built once and shared as ordinary
// types, so inside namespace mdroapi the short name [TypeIdentifier] binds to this inert attribute instead.
namespace mdroapi
{
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Enum | System.AttributeTargets.Delegate | System.AttributeTargets.Struct, Inherited = false)]
    internal sealed class TypeIdentifierAttribute : System.Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
