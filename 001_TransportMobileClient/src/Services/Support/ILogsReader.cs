/*
 * Reads the logs asynchronously and returns them zipped as a byte array.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Services.Support
{
    public interface ILogsReader
    {
        Task<byte[]> ReadZipped();
    }
}
