// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WinRetailServer
{
    /// <summary>
    /// The WinRetail server as the handheld sees it: a TCP server on 127.0.0.1 taking NUL-terminated ASCII requests
    /// and answering each with one NUL-terminated reply. Usable in-process: <c>new Server(null).Start(0)</c>.
    /// </summary>
    public partial class Server
    {
        public const int DefaultPort = 6767;

        /// <summary>Where each request is logged, one line each (stdout by default; null = no log).</summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>The seed file the tables were loaded from.</summary>
        public string SeedPath { get; }

        /// <summary>The port listened on after Start, else 0.</summary>
        public int Port { get; private set; }

        private readonly object _sync = new object();
        private TcpListener _listener;
        private CancellationTokenSource _stop;
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();

        /// <summary>Loads the tables from the seed file (null = SeedData.txt beside this assembly).</summary>
        public Server(string seedPath = null)
        {
            this.SeedPath = seedPath ?? DefaultSeedPath();
            this.Data = LoadSeed(this.SeedPath);
        }

        private static string DefaultSeedPath()
        {
            string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
            if (string.IsNullOrEmpty(dir))
                dir = AppContext.BaseDirectory;
            return Path.Combine(dir, "SeedData.txt");
        }

        /// <summary>Starts listening on 127.0.0.1; port 0 takes any free port. Returns the port listened on.</summary>
        public int Start(int port = 0)
        {
            if (this._listener != null)
                throw new InvalidOperationException("already started on port " + this.Port);
            this._stop = new CancellationTokenSource();
            this._listener = new TcpListener(IPAddress.Loopback, port);
            this._listener.Start();
            this.Port = ((IPEndPoint)this._listener.LocalEndpoint).Port;
            _ = this.AcceptLoop(this._listener, this._stop.Token);
            return this.Port;
        }

        /// <summary>Stops listening and closes every open connection.</summary>
        public void Stop()
        {
            if (this._listener == null)
                return;
            this._stop.Cancel();
            this._listener.Stop();
            foreach (var client in this._clients.Keys)
                client.Close();
            this._clients.Clear();
            this._listener = null;
            this.Port = 0;
        }

        private async Task AcceptLoop(TcpListener listener, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(token);
                }
                catch (Exception)
                {
                    return; // stopped
                }
                this._clients[client] = true;
                _ = Task.Run(() => this.Serve(client, token));
            }
        }

        /// <summary>One connection: requests one after another, each ending in NUL, each answered by one reply ending in NUL.</summary>
        private async Task Serve(TcpClient client, CancellationToken token)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var pending = new List<byte>();
                    var buffer = new byte[4096];
                    while (!token.IsCancellationRequested)
                    {
                        int n = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                        if (n == 0)
                            return; // the handheld closed the connection
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] != 0)
                            {
                                pending.Add(buffer[i]);
                                continue;
                            }
                            string request = Encoding.ASCII.GetString(pending.ToArray());
                            pending.Clear();
                            byte[] reply = Encoding.ASCII.GetBytes(this.Handle(request) + "\0");
                            await stream.WriteAsync(reply, 0, reply.Length, token);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // connection reset or server stopped: the handheld reconnects by itself
            }
            finally
            {
                this._clients.TryRemove(client, out _);
            }
        }

        /// <summary>Answers one request (without its NUL) and returns the reply (without its NUL).</summary>
        public string Handle(string request)
        {
            lock (this._sync)
            {
                try
                {
                    string command = request.Split('|')[0].Trim();
                    if (command == "ExecuteStoredProcedure")
                        return this.ExecuteStoredProcedure(request);
                    if (command == "GetUnitIDAndNameFromSerialNumber")
                        return this.GetUnitIDAndNameFromSerialNumber(request);
                    this.Write("unknown command, empty reply: " + request);
                    return "";
                }
                catch (Exception ex)
                {
                    this.Write("failed (" + ex.GetType().Name + ": " + ex.Message + "), empty reply: " + request);
                    return "";
                }
            }
        }

        private string ExecuteStoredProcedure(string text)
        {
            // ExecuteStoredProcedure|unit|user|Exec WRSP_ProcessRequest @DataXML='...' (the XML may hold '|' in values)
            var parts = text.Split('|', 4);
            if (parts.Length < 4)
                throw new FormatException("expected ExecuteStoredProcedure|unit|user|sql");
            var request = Request.Parse(parts[1], parts[2], parts[3]);

            if (!this.Handlers.TryGetValue(request.RequestID, out var handler))
            {
                this.Write(request + " -> unknown RequestID, empty reply");
                return "";
            }
            var result = handler(request);
            this.Write(request + " -> " + (result?.Rows.Count ?? 0) + " row(s)");
            return Format(result);
        }

        /// <summary>
        /// <c>GetUnitIDAndNameFromSerialNumber|serial | 1|serial|Debug|000|000|1.0</c> → <c>ID|Name|dd/MM/yyyy HH:mm:ss</c>.
        /// A serial number not known yet is registered as a new unit.
        /// </summary>
        private string GetUnitIDAndNameFromSerialNumber(string text)
        {
            var parts = text.Split('|');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim();
            string serial = parts.Length > 1 && parts[1].Length > 0 ? parts[1] : (parts.Length > 3 ? parts[3] : "");
            if (serial.Length == 0)
                throw new FormatException("no serial number");

            var unit = this.SelectOne("Units", ("SerialNumber", serial));
            string note = "";
            if (unit == null)
            {
                string id = this.NextNumber("Units", "UnitID", 3);
                unit = this.Insert("Units", ("UnitID", id), ("UnitName", "PDA " + id), ("SerialNumber", serial));
                note = " (new unit registered)";
            }
            string reply = Clean(Text(unit["UnitID"])) + "|" + Clean(Text(unit["UnitName"])) + "|"
                + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            this.Write("GetUnitIDAndNameFromSerialNumber " + string.Join(" ", parts, 1, parts.Length - 1) + " -> " + reply + note);
            return reply;
        }

        private void Write(string line)
        {
            this.Log?.WriteLine(DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + line);
        }
    }
}
