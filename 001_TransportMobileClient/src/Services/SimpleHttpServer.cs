/*
 * Runs an HttpListener whose accept loop the constructor starts on a background task; each
 * accepted request is handled to the end before the next one is taken. The four command paths only
 * raise events, so what happens depends on the subscribers, while data/ and logs/ paths stream a
 * file back. StopSafe closes the listener, which makes the pending accept fail and ends the loop.
 * A handler exception is logged and answered with status 500 and its message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Server.Client.Models.Data;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services
{
    /// <summary>
    /// Debug administration endpoint on localhost. Each request raises the matching event:
    /// GET /demo-tickets?phone=P, /remove-tickets, /demo-tariffs, /confirm-ticket?order=N&amp;serverId=S;
    /// GET /data/NAME and /logs/NAME return a file from the data or logs folder.
    /// </summary>
    class SimpleHttpServer
    {
        private static readonly ILogger Log = Logs.Get<SimpleHttpServer>();

        public class TicketConfirmedEventArgs
        {
            public int OrderNumber { get; set; }
            public string ServierId { get; set; }
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check when nobody
        /// has subscribed.
        /// </summary>
        public event Action<TicketConfirmedEventArgs> TicketConfirmed = _ => { };
        public event Action<string> DemoTicketsRequired = _ => { };
        public event Action RemoveAllTicketsRequired = () => { };
        public event Action<TransportData> DemoTariffsRequired = _ => { };

        private readonly string _dataDir;
        private readonly string _logsDir;
        private readonly HttpListener _listener = new();

        public SimpleHttpServer(string dataDir, string logsDir, int port)
        {
            _dataDir = dataDir;
            _logsDir = logsDir;
            _listener.Prefixes.Add($"http://localhost:{port}/");
            // Start must come before Task.Run: Listen's loop checks IsListening first and would
            // end at once on a listener not yet started.
            _listener.Start();
            Task.Run(Listen);
            Log.Info($"Admin HTTP service listens on localhost:{port}");
        }

        public void StopSafe()
        {
            try
            {
                _listener.Close();
            }
            catch (Exception e)
            {
                Log.Error(e, "Can't stop admin HTTP service");
            }
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                try
                {
                    // Handle runs synchronously on the loop, so a long file copy holds up every
                    // request behind it.
                    Handle(context);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Admin HTTP request failed");
                    Reply(context, 500, e.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            // Trimming both ends makes "/demo-tickets" and "/demo-tickets/" the same key.
            var path = context.Request.Url.AbsolutePath.Trim('/');
            switch (path)
            {
                case "demo-tickets":
                    // Without a phone query parameter the subscribers receive null.
                    DemoTicketsRequired(query["phone"]);
                    Reply(context, 200, "OK");
                    return;
                case "remove-tickets":
                    RemoveAllTicketsRequired();
                    Reply(context, 200, "OK");
                    return;
                case "demo-tariffs":
                    DemoTariffsRequired(TransportDemoData.Create());
                    Reply(context, 200, "OK");
                    return;
                case "confirm-ticket":
                    // int.Parse throws when order is missing or not a number; Listen turns that
                    // into a 500 reply.
                    TicketConfirmed(new TicketConfirmedEventArgs { OrderNumber = int.Parse(query["order"]), ServierId = query["serverId"] });
                    Reply(context, 200, "OK");
                    return;
            }

            // For example "logs/app.log" picks the logs folder; a path with neither prefix gets a
            // 404.
            var dir = path.StartsWith("data/") ? _dataDir : path.StartsWith("logs/") ? _logsDir : null;
            // Path.GetFileName keeps only the last segment, so "data/sub/x.json" looks for x.json
            // directly in the data folder and subfolders cannot be reached.
            var file = dir == null ? null : Path.Combine(dir, Path.GetFileName(path));
            if (file == null || !File.Exists(file))
            {
                Reply(context, 404, "Not found");
                return;
            }

            // FileShare.ReadWrite lets a file that the app still has open for writing, such as a
            // current log, be read.
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            context.Response.StatusCode = 200;
            stream.CopyTo(context.Response.OutputStream);
            context.Response.Close();
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            // The body is the text in UTF-8; Close sends the response.
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
