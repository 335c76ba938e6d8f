/*
 * Decides whether the updater can reach the network and its update server, going from local
 * adapter checks to remote requests. AllConnectivityChecks runs three stages in order: local
 * adapter state, then DNS, text and web reachability, then the update server. It stops at the
 * first stage that fails and publishes progress text through UpdaterSettings.curentLabael. Each
 * individual check catches its own exceptions and reports false, and only a full pass sets the
 * shared isConnectivityOK flag.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Updater
{

    public class ConnectivityCheck
    {
        /// <summary>
        /// CheckDNSLookup passes only when the first address returned for its lookup equals this
        /// value.
        /// </summary>
        public static IPAddress ipaddresOf_dns_msftncsi_com = IPAddress.Parse("131.107.255.255");
        /// <summary>
        /// Set to true only by a full pass of AllConnectivityChecks; nothing here sets it back to
        /// false.
        /// </summary>
        public static bool isConnectivityOK = false; 
       

        /// <summary>
        /// CheckNCSItext needs the response to equal this text exactly, with no extra characters
        /// such as a trailing newline.
        /// </summary>
        public static string ncsi_txt =  "Microsoft NCSI";

        /// <summary>
        /// Minimum speeds in bits per second, the unit of NetworkInterface.Speed, passed as
        /// minimumSpeed.
        /// </summary>
        public static int lan100Mbps = 100000000;
        public static int lan1Gbps  = 1000000000;



        /// <summary>
        /// A minimum of zero lets an adapter of any reported speed qualify.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            return IsNetworkAvailable(0);
        }

        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // The platform-wide test runs first, so when it reports no network the adapters are
            // never enumerated.
            if (!NetworkInterface.GetIsNetworkAvailable())
            { return false; }

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // An adapter counts only if it is up, is not a loopback or tunnel type, meets the
                // speed floor and has no "virtual" in its name or description, in any letter case.
                // For example, with minimumSpeed = 100000000, an active 1 Gbps Ethernet adapter
                // passes and an active 10 Mbps one does not.
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    networkInterface.Speed >= minimumSpeed &&
                    networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                    networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                    !networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {

                    // The first qualifying adapter is enough.
                    return true;
                }

            }
            return false;
        }

        

        public static bool CheckUpdateServersConnection(string hostname, string target)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Opening the stream sends the request, and the body is never read. Any
                    // exception, including the WebException that WebClient throws on an error
                    // status, becomes false.
                    using (client.OpenRead("http://" + hostname + "/" + target))
                    {
                        return true;
                    }
                }
            }
            catch (Exception )
            {
                return false;
            }
        }

        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch (Exception ) { 
           
               return false; 
            }
        }

        public static bool CheckDNSLookup()
        {
            try
            {
                IPAddress[] returned = Dns.GetHostAddresses("dns.msftncsi.com");

                // Only the first address is compared. An empty result throws, and the catch turns
                // that into false.
                if (returned[0].Equals(ipaddresOf_dns_msftncsi_com))
                { 
                    return true;
                }
                return false;
            }
            catch (Exception ) { 
                return false; 
            }
        }

        public static bool CheckNCSItext()
        {
            try
            {
                // HttpRead returns an error text instead of throwing on WebException, so a failed
                // request reaches the comparison and yields false.
                var response = Http.HttpRead("http", "www.msftncsi.com", "ncsi.txt", "", false);
                Console.WriteLine("response frome http://www.msftncsi.com/ncsi.txt ::" + response);
                if (response.Equals(ncsi_txt))
                { 
                    return true; 
                }
                return false;
            }
            catch (Exception ) { 
                return false; 
            }

        }


        public static bool AllConnectivityChecks()
        {
            try
            {
                UpdaterSettings.curentLabael = "Checking Network availability ";
                // This stage fails only when all three adapter checks return false.
                if (!IsNetworkAvailable() && !IsNetworkAvailable(lan100Mbps) && !IsNetworkAvailable(lan1Gbps))
                {
                    return false;
                }

                UpdaterSettings.curentLabael = "Checking DNS Server and Internet Connectivity";
                // One passing probe is enough. The probes short-circuit in order, so the later
                // network requests are skipped once an earlier one succeeds.
                if (!CheckDNSLookup() && !CheckNCSItext() && !CheckForInternetConnection())
                {
                    return false;
                }

                UpdaterSettings.curentLabael = "Checking Connectivity to Update Server";
                // The host and file for this last request come from UpdaterSettings.
                if (!CheckUpdateServersConnection(UpdaterSettings.GetUpdateHost(), UpdaterSettings.GetUpdateFile()))
                {
                    return false;
                }

                UpdaterSettings.curentLabael = "Connectivity checks passed";
                isConnectivityOK = true;
                return true;

            }
            catch (Exception ) 
            { 
                // The individual checks handle their own errors, so this catches failures from the
                // label updates or the UpdaterSettings calls.
                UpdaterSettings.curentLabael = "Connectivity Problem"; 
                return false; 
            }

        }
    }
}
