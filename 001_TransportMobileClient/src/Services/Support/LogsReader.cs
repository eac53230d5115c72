/*
 * Packs every matching log file from the app's log folder into one in-memory zip, with one entry
 * per file named by its file name, and returns the zip as bytes.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace TransportMobileClient.Services.Support
{
    internal class LogsReader : ILogsReader
    {
        public async Task<byte[]> ReadZipped()
        {
            string[] logFiles = Directory.GetFiles(App.LogsDir, "YoutTicket*.log");

            using var stream = new MemoryStream();
            // Passing true keeps the memory stream open after the archive is disposed. Disposing
            // writes the zip's central directory, so ToArray must come after this block.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string logFile in logFiles)
                {
                    var entry = archive.CreateEntry(Path.GetFileName(logFile));
                    // FileShare.ReadWrite lets this code read files that the logger still has
                    // open.
                    using var fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using Stream entryStream = entry.Open();
                    await fileStream.CopyToAsync(entryStream).ConfigureAwait(false);
                }
            }

            return stream.ToArray();
        }
    }
}
