/*
 * Declares an internal sealed attribute with no members beyond a parameterless constructor.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed partial class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
