/*
 * Asynchronously reads and writes a single boolean test-mode flag.
 */
using System.Threading.Tasks;

namespace Server.Client
{
    public interface ITestFlagStorage
    {
        Task<bool> IsTestMode();
        Task SetTestMode(bool value);
    }
}
