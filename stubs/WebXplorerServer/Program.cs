// Stand-in for the WebXplorer server, which cannot be had here: a small HTTP server on 127.0.0.1 that answers
// the query of WebXplorerQueryHelper with a serial's last result, read from a results file it is started with.
// The file holds one "<serial> <result>" pair a line; a later line for a serial is its newer result.
using System.Net;

namespace GALMEZA.WebXplorerServer
{
    /// <summary>
    /// Serves the last result of each serial found in a results file.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the server: <c>WebXplorerServer &lt;results file&gt; [port]</c>; it runs until stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: WebXplorerServer <results file> [port]");
                return 2;
            }

            var resultsFile = args[0];
            var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"WebXplorer stand-in listening on 127.0.0.1:{port}, results from '{resultsFile}'.");
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                Answer(context, resultsFile);
            }

            return 0;
        }

        private static void Answer(HttpListenerContext context, string resultsFile)
        {
            var serial = context.Request.QueryString["serial"];
            var result = context.Request.Url.AbsolutePath == "/lastresult" && !string.IsNullOrWhiteSpace(serial)
                ? FindLastResult(resultsFile, serial.Trim())
                : null;
            context.Response.StatusCode = result == null ? (int)HttpStatusCode.NotFound : (int)HttpStatusCode.OK;
            using (var writer = new StreamWriter(context.Response.OutputStream))
            {
                writer.Write(result ?? string.Empty);
            }

            context.Response.Close();
        }

        private static string FindLastResult(string resultsFile, string serial)
        {
            // The file is read on every query, so results added while the server runs are answered too.
            string result = null;
            foreach (var line in File.ReadLines(resultsFile))
            {
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0] == serial)
                {
                    result = parts[1];
                }
            }

            return result;
        }
    }
}
