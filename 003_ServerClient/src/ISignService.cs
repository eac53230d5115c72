/*
 * Asynchronously computes a string signature over a byte array.
 */
using System.Threading.Tasks;

namespace Server.Client
{
    public interface ISignService
    {
        Task<string> CalculateSignature(byte[] data);
    }
}
