namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Defined so that C# init-only setters and records compile on .NET Standard 2.0, which lacks
    /// this type.
    /// </summary>
    public class IsExternalInit
    {
    }
}
