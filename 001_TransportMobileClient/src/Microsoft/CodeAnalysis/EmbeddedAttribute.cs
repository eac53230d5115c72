/*
 * Declares an empty internal attribute in Microsoft.CodeAnalysis; it carries no data.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
