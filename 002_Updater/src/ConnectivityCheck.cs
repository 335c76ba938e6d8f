/*
 * Decides whether the updater can reach its update server by running probes in a fixed order: a
 * local network-interface scan, then name-resolution and web probes, then a TCP connect to the
 * update host on the port implied by MainClass.updateProtocl. AllConnectivityChecks drives the
 * sequence, publishes each stage in UpdaterSettings.curentLabael and logs through
 * UpdaterSettings.log. It sets the shared isConnectivityOK flag only when every stage passes. Each
 * probe turns its own exceptions into a logged false, so callers get a plain yes or no.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Updater
{
    public class ConnectivityCheck
	{
        /// <summary>
        /// Zero threshold: any qualifying interface counts, whatever speed it reports.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            return IsNetworkAvailable(0);
        }

        /// <summary>
        /// Returns true at the first interface that is up, is not loopback or tunnel, reports a
        /// Speed (bits per second) at or above minimumSpeed, and has no "virtual" in its name or
        /// description. The OS-wide availability check comes first, so the scan is skipped when the
        /// system reports no network at all.
        /// </summary>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up
                    && (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    && (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    && (networkInterface.Speed >= minimumSpeed)
                    && (networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0)
                    && (networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0)
                    && (!networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    )
                {
                    // The figure is in whole megabits: 100000000 logs as 100, and a threshold of 0
                    // logs as 0.
                    UpdaterSettings.log.Debug("network connection is available with connectivity more than " + (minimumSpeed / 1000000) + "/Mbps");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only hostname is used. The connection is opened and closed at once, so success means the
        /// port accepted a TCP handshake, not that the update file exists.
        /// </summary>
        public static bool CheckUpdateServersConnection(string hostname, string target)
        {
            TcpClient tcpClient = new TcpClient();
            int port;
            // Any protocol value other than "https" falls back to port 80.
            switch (MainClass.updateProtocl)
            {
                case "http":
                    port = 80;
                    break;
                case "https":
                    port = 443;
                    break;
                default:
                    port = 80;
                    break;
            }
            try
            {
                // Connect blocks until the handshake succeeds or throws; a refused connection or
                // an unresolved host lands in the catch.
                tcpClient.Connect(hostname, port);
                return true;
            }
            catch (Exception ex)
            {
                UpdaterSettings.log.Error(MainClass.updateProtocl + " Port  in not open on host " + hostname,ex);
                return false;
            }
            finally
            {
                // Runs on both paths, including after return true, so the socket is closed
                // whatever the outcome.
                tcpClient.Close();
            }
        }

        /// <summary>
        /// Succeeds as soon as the response stream opens and reads nothing from it. Any failure,
        /// such as DNS, timeout or an HTTP error status, is logged and reported as false.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead("http://www.google.com"))
                    {
                        client.Dispose();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdaterSettings.log.Error("No connection to http://www.google.com", ex);
                return false;
            }
        }

        /// <summary>
        /// Expected answer for the resolution probe in CheckDNSLookup, compared with
        /// IPAddress.Equals.
        /// </summary>
        public static IPAddress ipaddresOf_dns_msftncsi_com = IPAddress.Parse("131.107.255.255");
        public static bool CheckDNSLookup()
        {
            try
            {
                var addresslist = Dns.GetHostAddresses("dns.msftncsi.com");
                // Only the first resolved address is compared. An empty result throws on the
                // index, and the catch reports that as a failure.
                if (addresslist[0].Equals(ipaddresOf_dns_msftncsi_com))
                {
                    return true;
                }
                else
                {
                    UpdaterSettings.log.Error(" DNS server error NCSI sends a DNS lookup request for dns.msftncsi.com. This DNS address should resolve to 131.107.255.255. If the address does not match, then it is assumed that the internet connection is not functioning correctly.Ip adress resolved::" + string.Join<IPAddress>(", ", addresslist));
                    return false;
                }
            }
            catch (Exception ex)
            {
                UpdaterSettings.log.Error(" DNS server error NCSI sends a DNS lookup request for dns.msftncsi.com. This DNS address should resolve to 131.107.255.255. If the address does not match, then it is assumed that the internet connection is not functioning correctly.", ex);
                return false;
            }
        }

        /// <summary>
        /// Exact, case-sensitive body expected from the text probe; a trailing newline or different
        /// casing makes the check fail.
        /// </summary>
        public static string ncsi_txt = "Microsoft NCSI";
        public static bool CheckNCSItext()
        {
            try
            {
                string response = Http.HttpRead("http", "www.msftncsi.com", "ncsi.txt", "", false);
                System.Console.WriteLine("response frome http://www.msftncsi.com/ncsi.txt ::" + response);
                // A null response would throw on Equals and be caught below as a failure.
                if (response.Equals(ncsi_txt))
                {
                    return true;
                }
                else
                {
                    UpdaterSettings.log.Error("NCSI performs a DNS lookup on www.msftncsi.com, then requests http://www.msftncsi.com/ncsi.txt. This file is a plain-text file and contains only the text 'Microsoft NCSI'. resposne was::" + response);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UpdaterSettings.log.Error("NCSI performs a DNS lookup on www.msftncsi.com, then requests http://www.msftncsi.com/ncsi.txt. This file is a plain-text file and contains only the text 'Microsoft NCSI'.", ex);
                return false;
            }
        }

        /// <summary>
        /// Shared with MainClass, which also reads and sets it; this class only ever sets it to
        /// true.
        /// </summary>
        public static bool isConnectivityOK = false;
        /// <summary>
        /// Bits per second, matching the units of NetworkInterface.Speed; 1000000000 still fits in
        /// an int.
        /// </summary>
        public static int lan100Mbps = 100000000;
        public static int lan1Gbps = 1000000000;

        /// <summary>
        /// Stages run in order and stop at the first one that fails. A failure returns false
        /// without resetting isConnectivityOK, which leaves the fallback decision to the caller.
        /// </summary>
        public static bool AllConnectivityChecks()
        {
            try
            {
                UpdaterSettings.curentLabael = "Checking Network availability ";
                UpdaterSettings.log.Info(UpdaterSettings.curentLabael);
                // Fails only when no qualifying interface exists at any of the three thresholds.
                // The zero threshold is tried first, so the faster thresholds are evaluated only
                // when it fails.
                if (!IsNetworkAvailable()&&!IsNetworkAvailable(lan100Mbps)&&!IsNetworkAvailable(lan1Gbps))
                {
                    return false;
                }
                UpdaterSettings.curentLabael = "Checking DNS Server and Internet Connectivity";
                UpdaterSettings.log.Info(UpdaterSettings.curentLabael);
                // Short-circuit OR: the text probe runs only if the DNS probe fails, and the web
                // probe only if both fail.
                if (!(CheckDNSLookup() || CheckNCSItext() || CheckForInternetConnection()))
                {
                    return false;
                }
                UpdaterSettings.curentLabael = "Checking Connectivity to Update Server";
                UpdaterSettings.log.Info(UpdaterSettings.curentLabael);
                // Uses the configured host from settings; MainClass.Initialize tries default and
                // alternative hosts when this stage fails.
                if (!CheckUpdateServersConnection(UpdaterSettings.GetUpdateHost(), UpdaterSettings.GetUpdateFile()))
                {
                    return false;
                }
                UpdaterSettings.curentLabael = "Connectivity checks passed";
                UpdaterSettings.log.Info(UpdaterSettings.curentLabael);
                ConnectivityCheck.isConnectivityOK = true;
                return true;
            }
            catch (Exception ex)
            {
                // Failures caught here are logged at Debug level rather than Error.
                UpdaterSettings.curentLabael = "Connectivity Problem";
                UpdaterSettings.log.Debug(UpdaterSettings.curentLabael, ex);
                return false;
            }
        }
	}
}
