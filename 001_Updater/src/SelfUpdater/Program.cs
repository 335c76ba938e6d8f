/*
 * Runs one single-instance self-update pass and then launches the updater executable. Main takes a
 * named mutex and calls Initialize, which loads settings and decides connectivity. It then calls
 * StartUpdateProcess, which fetches and parses the update file and repeats SelfUpdate until every
 * listed self-update file passes its hash check or the retry limit is passed. SelfUpdate downloads
 * each mismatching file under the current directory through GetLocalTargetPath, and the static
 * fields carry the last file index, the fetched update text and the failed-file list between these
 * methods. Finally Main starts updaterExecutable with the skipselfupdate argument and exits.
 */
using System;
using System.Net;
using System.Threading;
using Updater;

namespace SelfUpdater
{
    using System.Windows.Forms;

    class Program
    {
        /// <summary>
        /// URL scheme shared by the update-file request in StartUpdateProcess and by every file
        /// download in SelfUpdate.
        /// </summary>
        public static string updateProtocl = "http";
        private static string appGuid =
            "4550FFF3-8318-CBE2-237C-529D07526C6F";
        /// <summary>
        /// Named mutex in the Local\ namespace, so only processes in the same Windows session see
        /// it; it is created unowned and Main tries to claim it.
        /// </summary>
        public static Mutex mutex = new Mutex(false, "Local\\" + appGuid);
        static void Main(string[] args)
        {
            // WaitOne(0) tests the mutex without blocking; false means another process in the
            // session holds it, so this instance counts down five seconds and exits with code 0
            // rather than updating at the same time.
            if (!Program.mutex.WaitOne(0, false))
            {
                Console.WriteLine("GallavoUpdater or GarriVia already running. Closing in 5 sec..");
                Thread.Sleep(1000);
                Console.WriteLine("GallavoUpdater or GarriVia already running. Closing in 4 sec..");
                Thread.Sleep(1000);
                Console.WriteLine("GallavoUpdater or GarriVia already running. Closing in 3 sec..");
                Thread.Sleep(1000);
                Console.WriteLine("GallavoUpdater or GarriVia already running. Closing in 2 sec..");
                Thread.Sleep(1000);
                Console.WriteLine("GallavoUpdater or GarriVia already running. Closing in 1 sec..");
                Thread.Sleep(1000);
                try
                {
                    // Any exception from releasing is swallowed, so the exit below is still
                    // reached.
                    Program.mutex.ReleaseMutex();
                }
                catch
                { }
                Environment.Exit(0);
            }
            // Order matters: Initialize sets ConnectivityCheck.isConnectivityOK, and
            // StartUpdateProcess reads that flag before doing any network work.
            Initialize();
            StartUpdateProcess();
            // selfUpdateRetryes is above the maximum here when the loop in StartUpdateProcess
            // stopped by giving up.
            if (Updater.UpdaterSettings.GetSelfUpdateRetryes() > Updater.UpdaterSettings.GetMaxSelfUpdateRetryes())
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                   // The executable name is resolved against the current directory and started
                   // with the skipselfupdate argument; a failure to start it is ignored.
                   pInfo.FileName = System.IO.Path.GetFullPath(Updater.UpdaterSettings.updaterExecutable);
                   pInfo.Arguments = "skipselfupdate";
                    System.Diagnostics.Process.Start(pInfo);
                }
                catch
                { }
            }
            else
            { 
                 try
                {
                    System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                   pInfo.FileName = System.IO.Path.GetFullPath(Updater.UpdaterSettings.updaterExecutable);
                   pInfo.Arguments = "skipselfupdate";
                    System.Diagnostics.Process.Start(pInfo);
                }
                catch
                { }
           
            }
            // Ends the process with exit code 0 once the updater has been started, or has failed
            // to start.
            Environment.Exit(0);
            System.Windows.Forms.Application.Exit();


        }
        /// <summary>
        /// Makes one self-update attempt and reports whether all listed files now match their
        /// hashes; the result also moves selfUpdateRetryes, which StartUpdateProcess and Main
        /// compare with the configured maximum.
        /// </summary>
        public static bool SelfUpdate()
        {
            // Past the maximum no downloads are tried, but the CheckAll below still runs and can
            // still reset the counter.
            if (Updater.UpdaterSettings.GetSelfUpdateRetryes() > Updater.UpdaterSettings.GetMaxSelfUpdateRetryes())
            {
                Updater.UpdaterSettings.log("!!! We try to Update the Updater " + Updater.UpdaterSettings.GetSelfUpdateRetryes() + " times without success. Please resintall updater to correct this problem !!!");
            }
            else
            {
                // selfFilesCount holds the last index, not the count, so the loop uses <=; with
                // three hashes it is 2 and i runs 0, 1, 2, reading the file array at the same
                // index as the hash array.
                selfFilesCount = Updater.UpdateInformaion.selfUpdateInformationHash.Length - 1;
                for (int i = 0; i <= selfFilesCount; i++)
                {
                    // Only files whose local hash check fails are fetched; files that already
                    // match are left untouched.
                    if (!Updater.HashCehcks.CheckFile(Updater.UpdateInformaion.selfUpdateInformationHash[i], Updater.UpdateInformaion.selfUpdateInformationFile[i]))
                    {
                        using (var client = new WebClient())
                        {
                            try
                            {
                                // A file named selfUpdaterExecutable is never downloaded and is
                                // marked as checked; continue leaves the using block, so the
                                // client is still disposed.
                                if (Updater.UpdateInformaion.selfUpdateInformationFile[i].Equals(Updater.UpdaterSettings.selfUpdaterExecutable))
                                {
                                    System.Console.WriteLine("skipping File{0}:", Updater.UpdaterSettings.selfUpdaterExecutable);
                                    Updater.UpdateInformaion.selfHashCheck = true;
                                    continue;
                                }
                                // Resolving first means a path outside the current directory
                                // throws into the catch below and is handled as a failed file.
                                string targetPath = GetLocalTargetPath(Updater.UpdateInformaion.selfUpdateInformationFile[i]);
                                System.Console.WriteLine("Downloading file " + Updater.UpdateInformaion.selfUpdateInformationFile[i]);
                                client.DownloadFile(updateProtocl + "://" + Updater.UpdaterSettings.GetUpdateHost() + "/" + Updater.UpdateInformaion.selfUpdateInformationFile[i] + "/0x" + Updater.UpdateInformaion.selfUpdateInformationHash[i].ToUpper(), targetPath);
                                while (client.IsBusy)
                                    System.Threading.Thread.Sleep(500);
                                Updater.UpdateInformaion.selfHashCheck = true;
                            }
                            catch (Exception e)
                            {
                                // Failed names are collected only while the counter is 0, so each
                                // appears once in the give-up message even after many attempts.
                                if(Updater.UpdaterSettings.GetSelfUpdateRetryes() == 0)
                                {errorsOccured=errorsOccured+"\t\t"+Updater.UpdateInformaion.selfUpdateInformationFile[i]+"\n";}
                                Updater.UpdateInformaion.selfHashCheck = false;
                                Console.WriteLine("error downloading file::{0} \n Error:{1}", Updater.UpdateInformaion.selfUpdateInformationFile[i], e);
                            }
                        }
                    }
                }
            }

            // Success comes from a fresh hash check of every file, not from the download results.
            // Success resets the counter to 0; failure increments it.
            if (Updater.HashCehcks.CheckAll(Updater.UpdateInformaion.selfUpdateInformationHash, Updater.UpdateInformaion.selfUpdateInformationFile))
            {
                Updater.UpdaterSettings.selfUpdateRetryes = 0;
                return true;
            }
            Updater.UpdaterSettings.selfUpdateRetryes++;
            return false;
        }
        /// <summary>
        /// Maps an update-list path to an absolute path under the current directory. With base
        /// C:\app\, data\a.dll gives C:\app\data\a.dll, while ..\a.dll resolves to C:\a.dll and
        /// throws UnauthorizedAccessException.
        /// </summary>
        private static string GetLocalTargetPath(string relativeFile)
        {
            string baseDir = System.IO.Path.GetFullPath(".");
            // The trailing separator keeps the prefix test exact, so a sibling such as C:\app2\x
            // does not pass for the base C:\app.
            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                baseDir += System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, relativeFile));
            if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("File path is outside of the updater folder: " + relativeFile);
            return target;
        }
        /// <summary>
        /// Last index of the self-update arrays, set by SelfUpdate before its loop.
        /// </summary>
        public static int selfFilesCount = 0;
        public static int gameFilesCount = 0;

        /// <summary>
        /// Raw text fetched for the update file and handed to AlayzeUpdateFileContent.
        /// </summary>
        public static string updateFileContent;

        /// <summary>
        /// Tab-indented, newline-separated names of the files that failed on the first attempt; it
        /// is shown in the give-up message box.
        /// </summary>
        public static string errorsOccured;

        /// <summary>
        /// Does nothing unless Initialize marked connectivity OK and the fetched text parses; it
        /// then repeats SelfUpdate until that returns true or the retry limit is passed.
        /// </summary>
        public static void StartUpdateProcess()
        {
            if (Updater.ConnectivityCheck.isConnectivityOK)
            {
                updateFileContent = Updater.Http.HttpRead(updateProtocl, Updater.UpdaterSettings.GetUpdateHost(), Updater.UpdaterSettings.GetUpdateFile(), Updater.UpdaterSettings.GetUpdateFile(), true);
                Console.WriteLine("Alayzing Update File Content");
                if (Updater.UpdateInformaion.AlayzeUpdateFileContent(updateFileContent))
                {
                    Console.WriteLine("We have a valid update information");
                    do
                    {
                        // The check runs before each attempt with a strict >. With a maximum of
                        // 10, eleven failing attempts move the counter from 0 to 11; the box then
                        // appears once and the loop breaks.
                        if (Updater.UpdaterSettings.GetSelfUpdateRetryes() > Updater.UpdaterSettings.GetMaxSelfUpdateRetryes())
                        {
                           MessageBox.Show("We tried to Self Update the Updater " + Updater.UpdaterSettings.GetSelfUpdateRetryes() + " times without success.\nPlease reinstall updater to correct this problem ! \n After Click OK Updater will start but skipping Self Update Procedure\n Read Only Files:\n" + errorsOccured, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        }
                    }
                    while (!Program.SelfUpdate());
                }
            }
        }

        /// <summary>
        /// Loads settings, then decides connectivity. If the configured checks fail but the
        /// built-in default host and file answer, those defaults replace the stored values.
        /// </summary>
        public static void Initialize()
        {
            Updater.UpdaterSettings.Initialize();
            Console.WriteLine("Connectivity Checks in Progress..");
            if (!Updater.ConnectivityCheck.AllConnectivityChecks())
            {
                if (Updater.ConnectivityCheck.CheckUpdateServersConnection(Updater.UpdaterSettings.updateHostDefaultValue, Updater.UpdaterSettings.updateFileDefaultValue))
                {
                    // Persisting through the setters means later runs start with the working
                    // values. It also updates the cached fields returned by GetUpdateFile and
                    // GetUpdateHost.
                    Updater.UpdaterSettings.SetUpdateFile(Updater.UpdaterSettings.updateFileDefaultValue);
                    Updater.UpdaterSettings.SetUpdateHost(Updater.UpdaterSettings.updateHostDefaultValue);
                    Updater.ConnectivityCheck.isConnectivityOK = true;
                    Console.WriteLine("Found incorect value in settings.ini file now Connectivity Is OK");
                }
                else
                {
                    Updater.ConnectivityCheck.isConnectivityOK = false;
                    Console.WriteLine("Problem with Connectivity");
                }
            }
            else
            {
                Console.WriteLine("Connectivity Is OK");
                Updater.ConnectivityCheck.isConnectivityOK = true;
            }
        }

    }
}
