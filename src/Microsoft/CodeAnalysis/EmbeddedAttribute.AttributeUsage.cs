#pragma warning disable CA1852
using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Inherited = false, so classes derived from a marked class do not carry this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class
        | AttributeTargets.Event
        | AttributeTargets.Delegate
        | AttributeTargets.Enum
        | AttributeTargets.Struct
        | AttributeTargets.Interface,
        Inherited = false)]
    internal sealed partial class EmbeddedAttribute : Attribute
    {
    }
}
