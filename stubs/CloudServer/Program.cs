// Stand-in replacement for the program's cloud servers (platform API and self-capture service).
// Sign-in is a plain stand-in that checks the data file's users.
using System;
using System.IO;
using System.Threading;

namespace FenleBex.CloudServer
{
    public static class Program
    {
        // FenleBex.CloudServer.exe PORT [DATAFILE]; serves until Enter or Ctrl+C.
        public static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Uso: FenleBex.CloudServer.exe PUERTO [ARCHIVO_DE_DATOS]");
                Environment.ExitCode = 2;
                return;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new CloudServer(dataFile))
            {
                server.Start(port);
                Console.WriteLine("Listening on http://127.0.0.1:" + port + " (api: /api, capture: /capture)");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                // Without console input ReadLine gives null at once; then only Ctrl+C stops it.
                new Thread(() =>
                {
                    if (Console.In.ReadLine() != null)
                    {
                        stop.Set();
                    }
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
        }
    }
}
