/*
 * Sealed internal attribute with no data, so only its presence on a target carries meaning.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
