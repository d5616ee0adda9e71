// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Threading;

namespace WinRetailServer
{
    public static class Program
    {
        /// <summary><c>dotnet run --project stubs/WinRetailServer [-- --port N] [--seed path]</c></summary>
        public static int Main(string[] args)
        {
            int port = Server.DefaultPort;
            string seed = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                    i++;
                else if (args[i] == "--seed" && i + 1 < args.Length)
                    seed = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: WinRetailServer [--port N] [--seed path]   (default port " + Server.DefaultPort + ")");
                    return 2;
                }
            }

            Server server;
            try
            {
                server = new Server(seed);
                port = server.Start(port);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WinRetail stand-in could not start: " + ex.Message);
                return 1;
            }
            Console.WriteLine("WinRetail stand-in listening on 127.0.0.1:" + port);
            Console.WriteLine("seed: " + server.SeedPath + "; Ctrl+C stops it");

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            server.Stop();
            Console.WriteLine("WinRetail stand-in stopped");
            return 0;
        }
    }
}
