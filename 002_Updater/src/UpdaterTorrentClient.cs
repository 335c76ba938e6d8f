/*
 * Downloads the game client over BitTorrent with MonoTorrent and reports progress to the updater
 * UI. The constructor derives paths from the working directory and settings, then runs StartEngine
 * on the calling thread. StartEngine picks a port with no TCP listener, fetches the .torrent over
 * HTTP, registers one manager and polls it until the download finishes or the update information
 * changes. Every member is static, so the fields work as shared status between the polling loop,
 * the UPnP callbacks and shutdown, which stops the torrents, saves DHT nodes and disposes the
 * engine.
 */
using System;
using System.Threading;
using MonoTorrent.Common;
using MonoTorrent.Client;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Mono.Nat;
using System.Diagnostics;
using System.Net.Sockets;
using System.Linq;

namespace Updater
{


   public class UpdaterTorrentClient
   {
      /// <summary>
      /// Set by the constructor; creating a second instance overwrites them for all static members.
      /// </summary>
      public static String dhtNodeFile;
      public static String basePath;
      public static String downloadsPath;
      public static String fastResumeFile;
      public static INatDevice igpDevice;
      public static ClientEngine engine;
      public static List<TorrentManager> torrents;
      public static Top10Listener listener;

      /// <summary>
      /// Percentage from 0 to 100, copied from the manager on each poll and used for the completion
      /// test.
      /// </summary>
      public static double torrentProgress;
      public static String torrentState;
      public static int port;
      /// <summary>
      /// True only after a torrent was registered, and reset whenever polling ends or setup fails.
      /// </summary>
      public static bool torrentClientState = false;
      public static double torrentDownloadSpeed;
      public static double torrentUploadSpeed;



      /// <summary>
      /// StartEngine contains the whole polling loop, so construction returns only after
      /// completion, a setup failure or an update-triggered restart.
      /// </summary>
      public UpdaterTorrentClient()
      {
         basePath = Environment.CurrentDirectory;
         downloadsPath = Path.Combine(basePath, UpdaterSettings.GetGameClientDir());
         fastResumeFile = Path.Combine(downloadsPath, "fastresume.data");
         dhtNodeFile = Path.Combine(basePath, "DhtNodes");
         torrents = new List<TorrentManager>();
         listener = new Top10Listener(10);

         // Unhandled exceptions are only logged here; nothing is recovered.
         AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
         {

            UpdaterSettings.log.Debug(" UnhandledException" + e.ExceptionObject); };
         Thread.GetDomain().UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
         {

            UpdaterSettings.log.Debug(" UnhandledException" + e.ExceptionObject); };



         StartEngine();
      }



      private static void StartEngine()
      {

         port = UpdaterSettings.GetAria2cTorrentPort();
         Torrent torrent = null;

         EngineSettings es = new EngineSettings(downloadsPath, port);
         es.PreferEncryption = false;
         es.AllowedEncryption = MonoTorrent.Client.Encryption.EncryptionTypes.All;
         // The configured limits are multiplied by 1024, so a setting of 500 becomes 512000.
         TorrentSettings defaults = new TorrentSettings(4, 150, UpdaterSettings.GetMaxOverallDownloadLimit() * 1024, UpdaterSettings.GetMaxOverallUploadLimit() * 1024);

         engine = new ClientEngine(es);

         // Both out-of-range cases go to the minimum. For example, with a range of 6881 to 6999, a
         // configured 7005 becomes 6881, not 6999.
         if (port < UpdaterSettings.randomTorrentPortMinValue)
            port = UpdaterSettings.randomTorrentPortMinValue;
         if (port > UpdaterSettings.randomTorrentPortMaxValue)
            port = UpdaterSettings.randomTorrentPortMinValue;
         // Scans upward from the chosen port and wraps to the minimum after the maximum. The loop
         // ends only when a port with no active TCP listener is found.
         while (true)
         {


            if (CheckAvailableServerPort(port))
            {
               break;
            }
            port++;
            if (port > UpdaterSettings.randomTorrentPortMaxValue)
               port = UpdaterSettings.randomTorrentPortMinValue;
         }

         // The engine was built with the configured port, so it is rebound to whichever port the
         // scan settled on.
         engine.ChangeListenEndpoint(new System.Net.IPEndPoint(System.Net.IPAddress.Any, port));



         if (!Directory.Exists(engine.Settings.SavePath))
            Directory.CreateDirectory(engine.Settings.SavePath);


         // Any failure in download, parsing or registration disposes the engine and returns before
         // anything is started.
         try
         {

            byte[] data;
            using (WebClient client = new WebClient())
               data = client.DownloadData(UpdateInformaion.torrentUrl);
            torrent = Torrent.Load(data);
            UpdaterSettings.log.Info("Torrent Hash info::" + torrent.InfoHash.ToString());
            TorrentManager tman = new TorrentManager(torrent, downloadsPath, defaults);
            engine.Register(tman);
            torrents.Add(tman);
         }
         catch (System.Exception ex)
         {
            UpdaterSettings.log.Error("invalid torrent or fail to add torrent", ex);
            engine.Dispose();
            torrentClientState = false;
            return;
         }

         if (torrents.Count == 0)
         {
            UpdaterSettings.log.Error("No torrents found in the Torrents directory");
            UpdaterSettings.log.Error("Exiting...");
            engine.Dispose();
            torrentClientState = false;
            return;
         }

         torrentClientState = true;


         // Discovery is asynchronous and the mapping happens later in DeviceFound. Removing the
         // handler first keeps a repeated StartEngine from subscribing it twice.
         if (UpdaterSettings.GetIsUpnpNatMappingEnabled())
         {
            try
            {
               NatUtility.DeviceFound -= DeviceFound;
               NatUtility.DeviceFound += DeviceFound;
               NatUtility.StartDiscovery();
            }
            catch (Exception ex)
            {
               UpdaterSettings.log.Warn("You do not have an UPnP-enabled router.", ex);
            }
         }
         defaults.EnablePeerExchange = true;
         engine.LocalPeerSearchEnabled = true;

         // Every file in the torrent is fetched at highest priority.
         foreach (TorrentFile file in torrent.Files)
         {
            file.Priority = Priority.Highest;
         }

         engine.StartAll();
         // With zero precision, completion requires Progress to equal exactly 100.
         const double progressPrecision = 0;
         DateTime startTime = DateTime.Now;
         bool loop = true;
         while (loop)
         {


            loop = torrents.Exists(delegate(TorrentManager m)
                          {
                             return m.State != TorrentState.Stopped;
                          }
                             );
            // With one torrent these fields describe it. With several, the last manager's values
            // win.
            foreach (TorrentManager manager in torrents)
            {


               torrentState = manager.State.ToString();
               torrentProgress = manager.Progress;
               torrentDownloadSpeed = engine.TotalDownloadSpeed;
               torrentUploadSpeed = engine.TotalUploadSpeed;

            }
            // Speeds are shown in KB/s, rounded. For example, 153600 bytes per second appears as
            // 150.
            MainClass.UpdateLabel("Progress " + Math.Round(torrentProgress, 2) + "%" + "| " + torrentState + "| Download Speed " + Math.Round(engine.TotalDownloadSpeed / 1024.0, 0) + "/KBps | Upload speed " + Math.Round(engine.TotalUploadSpeed / 1024.0, 0) + "/KBps | P2P Conections " + engine.ConnectionManager.OpenConnections);
            // Floors the value, so 99.7 shows as 99 and the bar reaches 100 only at completion.
            MainClass.UpdateProgressBar(Convert.ToInt32(Math.Floor(torrentProgress)));
            UpdaterSettings.log.Debug(string.Format("Progress {0}% open Conections:{1} Download speed:{2} KBps Upload speed {3} ", Math.Round(torrentProgress, 2), engine.ConnectionManager.OpenConnections, Math.Round(engine.TotalDownloadSpeed / 1024.0, 0), Math.Round(engine.TotalUploadSpeed / 1024.0, 0)));
            TimeSpan timeDiff = DateTime.Now - startTime;
            // Once recheckInterval minutes have passed, the update file is fetched again. If
            // parsing fails, the timer is not reset, so the check repeats on every 3-second poll.
            if (timeDiff.TotalMinutes > UpdaterSettings.recheckInterval)
            {
               var previousHashes = UpdateInformaion.gameUpdateInformationHash;
               var previousFiles = UpdateInformaion.gameUpdateInformationFile;
               string httpMessage = Http.HttpRead(MainClass.updateProtocl, UpdaterSettings.GetUpdateHost(), UpdaterSettings.GetUpdateFile(), UpdaterSettings.GetUpdateFile(), true);
               if (UpdateInformaion.AlayzeUpdateFileContent(httpMessage))
               {
                  // Same file list and hashes means nothing changed, so the timer restarts and
                  // downloading continues.
                  if (UpdateInformaion.gameUpdateInformationFile.SequenceEqual(previousFiles)
                      &&
                          UpdateInformaion.gameUpdateInformationHash.SequenceEqual(previousHashes)
                      )
                  {
                     startTime = DateTime.Now;
                     UpdaterSettings.log.Info("No need to restart Torrent Client ");
                  }
                  else
                  {
                     // Changed update data stops and disposes this engine, and clearing loop ends
                     // polling after this pass.
                     shutdown();
                     loop = false;
                     torrentClientState = false;
                     MainClass.StartTorrent();
                     MainClass.UpdateLabel("New Update Available Restartnig");
                     Thread.Sleep(1000);

                  }

               }
            }
            if (torrentProgress == (100 - progressPrecision))
            {


               if (UpdaterSettings.GetIsUpnpNatMappingEnabled())
               {
                  try
                  {
                     // Uses the device stored by DeviceFound. If none was found or the lookup
                     // fails, the exception is logged as a warning and completion continues.
                     Mapping tcpMapping = igpDevice.GetSpecificMapping(Protocol.Tcp, port);
                     Mapping udpMapping = igpDevice.GetSpecificMapping(Protocol.Udp, port);
                     igpDevice.DeletePortMap(tcpMapping);
                     igpDevice.DeletePortMap(udpMapping);
                     UpdaterSettings.log.Info("Upnp NAT removed for protocl TCP/UDP, port:" + port);
                     NatUtility.StopDiscovery();
                  }
                  catch (Exception ex)
                  {
                     UpdaterSettings.log.Warn("You do not have an UPnP-enabled router.", ex);
                  }
               }
               loop = false;
               torrentClientState = false;
               // Pending disk writes are flushed before returning. The engine itself is not
               // stopped here.
               engine.DiskManager.Flush();
               return;
            }
            Thread.Sleep(3000);

         }
      }

      /// <summary>
      /// The lock serializes writes to the shared listener from event threads.
      /// </summary>
      private static void manager_PeersFound(object sender, PeersAddedEventArgs e)
      {
         lock (listener)
            listener.WriteLine(String.Format("Found {0} new peers and {1} existing peers", e.NewPeers, e.ExistingPeers));
      }

      #region Helper Methods



      /// <summary>
      /// Emits a blank line, a dashed line and another blank line. Passing null makes AppendFormat
      /// use plain Append.
      /// </summary>
      private static void AppendSeperator(StringBuilder sb)
      {
         AppendFormat(sb, "", null);
         AppendFormat(sb, "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - -", null);
         AppendFormat(sb, "", null);
      }

      /// <summary>
      /// A null formatting array appends str literally, so braces in it need no escaping. Every
      /// call ends the line.
      /// </summary>
      private static void AppendFormat(StringBuilder sb, string str, params object[] formatting)
      {
         if (formatting != null)
            sb.AppendFormat(str, formatting);
         else
            sb.Append(str);
         sb.AppendLine();
      }
      #endregion
      /// <summary>
      /// Stops each manager in turn and polls every 250 ms until it reports Stopped, so it blocks
      /// until all have stopped. DHT nodes are saved before Dispose because DhtEngine belongs to
      /// the engine. Every Debug trace listener is then flushed and closed, followed by a 2-second
      /// pause.
      /// </summary>
      public static void shutdown()
      {
         for (int i = 0; i < torrents.Count; i++)
         {
            torrents[i].Stop();
            while (torrents[i].State != TorrentState.Stopped)
            {
               Thread.Sleep(250);
            }
         }
         File.WriteAllBytes(dhtNodeFile, engine.DhtEngine.SaveNodes());
         engine.Dispose();
         // The loop variable shadows the static listener field inside this loop.
         foreach (TraceListener listener in Debug.Listeners)
         {
            listener.Flush();
            listener.Close();
         }
         Thread.Sleep(2000);

      }
      /// <summary>
      /// Returns false if any active TCP listener, on any local address, uses this port. UDP
      /// sockets and outgoing connections are not checked.
      /// </summary>
      private static bool CheckAvailableServerPort(int port)
      {
         UpdaterSettings.log.Info("Checking Port " + port);
         bool hit = true;

         IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
         IPEndPoint[] tcpconnInfoArray = ipGlobalProperties.GetActiveTcpListeners();
         foreach (IPEndPoint endpoint in tcpconnInfoArray)
         {
            if (endpoint.Port == port)
            {
               hit = false;
               break;
            }
         }
         UpdaterSettings.log.Info("Port " + port + " available = " + hit);

         return hit;
      }
      /// <summary>
      /// Maps the same external and internal port for TCP and UDP, then stops discovery. The device
      /// is kept in igpDevice so the completion code can delete both mappings.
      /// </summary>
      private static void DeviceFound(object sender, DeviceEventArgs args)
      {
         igpDevice = args.Device;
         UpdaterSettings.log.Debug(igpDevice.ToString());
         igpDevice.CreatePortMap(new Mapping(Protocol.Tcp, port, port));
         igpDevice.CreatePortMap(new Mapping(Protocol.Udp, port, port));

         UpdaterSettings.log.Info("Upnp NAT add for protocl TCP/UDP, port:" + port);
         NatUtility.StopDiscovery();
      }
      /// <summary>
      /// Only logs the lost device's type. igpDevice is left unchanged.
      /// </summary>
      private static void DeviceLost(object sender, DeviceEventArgs args)
      {
         INatDevice device = args.Device;
         UpdaterSettings.log.Info("Device Lost, Type:" + device.GetType().Name);
      }
   }
}
