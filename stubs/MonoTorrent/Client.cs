// Stand-in for the MonoTorrent client: only the members that UpdaterTorrentClient calls.
// The BitTorrent work is handed to aria2c, driven over its JSON-RPC interface on a free loopback port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Common;

namespace MonoTorrent.Client.Encryption
{
    [Flags]
    public enum EncryptionTypes { PlainText = 1, RC4Header = 2, RC4Full = 4, All = PlainText | RC4Header | RC4Full }
}

namespace MonoTorrent.Client
{
    public class EngineSettings
    {
        public string SavePath { get; set; }
        public int ListenPort { get; set; }
        public bool PreferEncryption { get; set; }
        public EncryptionTypes AllowedEncryption { get; set; }

        public EngineSettings(string savePath, int listenPort)
        {
            SavePath = savePath;
            ListenPort = listenPort;
            PreferEncryption = true;
            AllowedEncryption = EncryptionTypes.All;
        }
    }

    public class TorrentSettings
    {
        public int UploadSlots { get; set; }
        public int MaxConnections { get; set; }
        public int MaxDownloadSpeed { get; set; }
        public int MaxUploadSpeed { get; set; }
        public bool EnablePeerExchange { get; set; }

        /// <summary>
        /// UploadSlots is stored but never passed to aria2c, so it has no effect in this stub,
        /// unlike MonoTorrent, where it limits how many peers are uploaded to at once.
        /// </summary>
        public TorrentSettings(int uploadSlots, int maxConnections, int maxDownloadSpeed, int maxUploadSpeed)
        {
            UploadSlots = uploadSlots;
            MaxConnections = maxConnections;
            MaxDownloadSpeed = maxDownloadSpeed;
            MaxUploadSpeed = maxUploadSpeed;
        }
    }

    public class PeersAddedEventArgs : EventArgs
    {
        public int NewPeers { get; set; }
        public int ExistingPeers { get; set; }
    }

    public class TorrentManager
    {
        internal ClientEngine Engine;
        internal string Gid;
        private Torrent torrent;
        private string savePath;
        private TorrentSettings settings;

        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            this.torrent = torrent;
            this.savePath = savePath;
            this.settings = settings;
        }

        internal void Start()
        {
            Dictionary<string, string> options = new Dictionary<string, string>
            {
                { "dir", savePath },
                { "max-download-limit", settings.MaxDownloadSpeed.ToString() },
                { "max-upload-limit", settings.MaxUploadSpeed.ToString() },
                { "bt-max-peers", settings.MaxConnections.ToString() },
                { "enable-peer-exchange", settings.EnablePeerExchange ? "true" : "false" }
            };
            Gid = (string)Engine.Call("aria2.addTorrent", Convert.ToBase64String(torrent.Data), new object[0], options);
        }

        private Dictionary<string, object> Status()
        {
            if (Gid == null)
            {
                return null;
            }
            try
            {
                return (Dictionary<string, object>)Engine.Call("aria2.tellStatus", Gid);
            }
            catch (WebException)
            {
                return null;
            }
        }

        public TorrentState State
        {
            get
            {
                Dictionary<string, object> status = Status();
                if (status == null || (string)status["status"] == "removed" || (string)status["status"] == "complete")
                {
                    return TorrentState.Stopped;
                }
                if ((string)status["status"] == "error")
                {
                    return TorrentState.Error;
                }
                return ProgressOf(status) == 100 ? TorrentState.Seeding : TorrentState.Downloading;
            }
        }

        public double Progress
        {
            get
            {
                Dictionary<string, object> status = Status();
                return status == null ? 0 : ProgressOf(status);
            }
        }

        internal int Connections
        {
            get
            {
                Dictionary<string, object> status = Status();
                return status == null ? 0 : int.Parse((string)status["connections"]);
            }
        }

        private static double ProgressOf(Dictionary<string, object> status)
        {
            long total = long.Parse((string)status["totalLength"]);
            return total == 0 ? 0 : long.Parse((string)status["completedLength"]) * 100.0 / total;
        }

        public void Stop()
        {
            if (Gid != null)
            {
                Engine.Call("aria2.remove", Gid);
            }
        }
    }

    public class ConnectionManager
    {
        private ClientEngine engine;

        internal ConnectionManager(ClientEngine engine)
        {
            this.engine = engine;
        }

        public int OpenConnections
        {
            get { return engine.Torrents.Sum(manager => manager.Connections); }
        }
    }

    public class DiskManager
    {
        // aria2c runs with --disk-cache=0: every piece is on disk as soon as it is verified.
        public void Flush()
        {
        }
    }

    public class DhtEngine
    {
        internal string NodeFile = Path.Combine(Path.GetTempPath(), "aria2-dht-" + Process.GetCurrentProcess().Id + ".dat");

        public byte[] SaveNodes()
        {
            return File.Exists(NodeFile) ? File.ReadAllBytes(NodeFile) : new byte[0];
        }
    }

    public class ClientEngine : IDisposable
    {
        internal List<TorrentManager> Torrents = new List<TorrentManager>();
        private Process aria2c;
        private int rpcPort;

        public EngineSettings Settings { get; private set; }
        public bool LocalPeerSearchEnabled { get; set; }
        public ConnectionManager ConnectionManager { get; private set; }
        public DiskManager DiskManager { get; private set; }
        public DhtEngine DhtEngine { get; private set; }

        public ClientEngine(EngineSettings settings)
        {
            Settings = settings;
            ConnectionManager = new ConnectionManager(this);
            DiskManager = new DiskManager();
            DhtEngine = new DhtEngine();
        }

        /// <summary>
        /// Only the port is kept and the address is ignored. The port reaches aria2c only as a
        /// launch argument in StartAll, so a call after StartAll changes nothing, unlike
        /// MonoTorrent, which moves its listener to the new endpoint.
        /// </summary>
        public void ChangeListenEndpoint(IPEndPoint endpoint)
        {
            Settings.ListenPort = endpoint.Port;
        }

        public void Register(TorrentManager manager)
        {
            manager.Engine = this;
            Torrents.Add(manager);
        }

        /// <summary>
        /// Unlike MonoTorrent, which starts its torrents in-process, this launches aria2c and waits
        /// for its RPC port. A WebException is rethrown once aria2c has exited or after 51 failed
        /// tries about 200 ms apart, roughly ten seconds.
        /// </summary>
        public void StartAll()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            rpcPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            bool plainTextAllowed = (Settings.AllowedEncryption & EncryptionTypes.PlainText) != 0;
            aria2c = Process.Start(new ProcessStartInfo("aria2c", string.Join(" ", new[]
            {
                "--enable-rpc", "--rpc-listen-port=" + rpcPort, "--rpc-listen-all=false",
                "--dir=\"" + Settings.SavePath + "\"", "--listen-port=" + Settings.ListenPort, "--dht-listen-port=" + Settings.ListenPort,
                "--dht-file-path=\"" + DhtEngine.NodeFile + "\"", "--bt-enable-lpd=" + (LocalPeerSearchEnabled ? "true" : "false"),
                "--bt-require-crypto=" + (plainTextAllowed ? "false" : "true"), "--bt-min-crypto-level=" + (Settings.PreferEncryption ? "arc4" : "plain"),
                "--seed-ratio=0.0", "--check-integrity=true", "--allow-overwrite=true", "--auto-file-renaming=false",
                "--disk-cache=0", "--rpc-save-upload-metadata=false", "--file-allocation=none", "--stop-with-process=" + Process.GetCurrentProcess().Id, "--quiet=true"
            }))
            { UseShellExecute = false });
            for (int tries = 0; ; tries++)
            {
                try
                {
                    Call("aria2.getVersion");
                    break;
                }
                catch (WebException)
                {
                    if (tries == 50 || aria2c.HasExited)
                    {
                        throw;
                    }
                    Thread.Sleep(200);
                }
            }
            foreach (TorrentManager manager in Torrents)
            {
                manager.Start();
            }
        }

        private double GlobalStat(string key)
        {
            return aria2c == null ? 0 : double.Parse((string)((Dictionary<string, object>)Call("aria2.getGlobalStat"))[key]);
        }

        public double TotalDownloadSpeed
        {
            get { return GlobalStat("downloadSpeed"); }
        }

        public double TotalUploadSpeed
        {
            get { return GlobalStat("uploadSpeed"); }
        }

        internal object Call(string method, params object[] parameters)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            string request = json.Serialize(new Dictionary<string, object> { { "jsonrpc", "2.0" }, { "id", "1" }, { "method", method }, { "params", parameters } });
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string response = client.UploadString("http://127.0.0.1:" + rpcPort + "/jsonrpc", request);
                return json.Deserialize<Dictionary<string, object>>(response)["result"];
            }
        }

        /// <summary>
        /// Unlike MonoTorrent's in-process dispose, this asks aria2c to shut down over RPC, waits
        /// up to 10 s and then kills the process.
        /// </summary>
        public void Dispose()
        {
            if (aria2c == null || aria2c.HasExited)
            {
                return;
            }
            try
            {
                Call("aria2.shutdown");
            }
            catch (WebException)
            {
            }
            if (!aria2c.WaitForExit(10000))
            {
                aria2c.Kill();
            }
        }
    }
}
