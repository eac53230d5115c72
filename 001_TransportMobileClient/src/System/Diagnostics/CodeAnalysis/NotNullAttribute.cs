namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Defined because .NET Standard 2.0 lacks this nullability attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
