using System.Runtime.CompilerServices;

#if NETSTANDARD
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit
    {
    }
}
#endif
