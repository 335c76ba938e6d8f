/*
 * Drives the updater process from start to exit. Main enforces a single instance through a named
 * mutex, loads settings and optionally moves old layout files, then opens the Flash-based window
 * or NoFlashGUI depending on the setting and a registry check. The update sequence is Initialize,
 * which picks a reachable host and sets ConnectivityCheck.isConnectivityOK, then
 * StartUpdateProcess. That method returns early without the flag; otherwise it fetches and parses
 * the update list, loops SelfUpdate, runs GameUpdate and falls back to the torrent client when
 * game hashes fail. Status text and progress live in static fields so either window can show them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;

namespace Updater
{
	class MainClass
	{
        /// <summary>
        /// Protocol name used in download URLs; ConnectivityCheck also reads it to pick port 80 or
        /// 443.
        /// </summary>
        public static string updateProtocl = "http";

        public static bool flashgui = true;
		public static bool isUpdateRunning = false;
        public static bool skipSelfUpdate = false;
		/// <summary>
		/// Prefixed with "Local\\" to name the mutex, so the single-instance lock applies per user
		/// session.
		/// </summary>
		static string appGuid = "4550FFF3-8318-CBE2-237C-529D07526C6F";

        public static string updateFileContent="";

        public static string curentLabael="";
        public static int curentProgress = 0;

        /// <summary>
        /// Holds the last index of the self file array (length minus one), set by SelfUpdate and
        /// reused by GameUpdate for progress; it stays 0 when self update is skipped.
        /// </summary>
        public static int selfFilesCount = 0;
        public static int gameFilesCount = 0;
		/// <summary>
		/// Created unowned. Main takes it with a zero-timeout wait, and the exit paths release it
		/// before Environment.Exit.
		/// </summary>
		public static Mutex mutex = new Mutex(false, "Local\\" + appGuid);

        /// <summary>
        /// Cleared at the end of Initialize whichever connectivity branch was taken.
        /// </summary>
        public static bool initializeInProgress = true;
        public static bool isForceLocalUpdateRunning = false;

        /// <summary>
        /// The result also updates the Flash GUI flag in UpdaterSettings. A missing GUI file
        /// disables it through the variant that skips the ini write, while the registry outcome
        /// goes through SetIsFlashGUIEnabled.
        /// </summary>
        public static bool isFlashActivexInstalled() {
            if (!File.Exists(Path.GetFullPath(UpdaterSettings.flashGUIfile))) {
                UpdaterSettings.SetIsFlashGUIEnabledNoIniFileWrite(false);
                return false;
            }
            // Each null-conditional step yields null when a key is missing, so an incomplete
            // registry path ends as a null value rather than an exception.
            string value = (string)Registry.LocalMachine.OpenSubKey("SOFTWARE", RegistryKeyPermissionCheck.ReadSubTree)?.OpenSubKey("Classes", RegistryKeyPermissionCheck.ReadSubTree)?.OpenSubKey("CLSID", RegistryKeyPermissionCheck.ReadSubTree)?.OpenSubKey("{D27CDB6E-AE6D-11cf-96B8-444553540000}", RegistryKeyPermissionCheck.ReadSubTree)?.OpenSubKey("ProgID", RegistryKeyPermissionCheck.ReadSubTree)?.GetValue("");
            // Only ProgID values matching major version 10 or 11 are accepted; any other value, or
            // none, disables the Flash GUI.
            if (value != null && Regex.Match(value, "ShockwaveFlash.ShockwaveFlash.(10|11)").Success) {
                UpdaterSettings.log.Debug("Flash Version  10 OR 11 ::" + value + "::");
                UpdaterSettings.SetIsFlashGUIEnabled(true);
                return true;
            }
            UpdaterSettings.SetIsFlashGUIEnabled(false);
            return false;
        }

		/// <summary>
		/// Tries hosts from most to least preferred and stops at the first that works. It runs the
		/// full checks on the configured host, then TCP-only probes of the default host, the
		/// configured alternative host and the default alternative host. The fallback branches skip
		/// the network and DNS stages.
		/// </summary>
		public static void Initialize()
		{
			UpdateLabel("Connectivity Checks in Progress..");
			if (ConnectivityCheck.AllConnectivityChecks())
			{
				UpdateLabel("Connectivity Is OK");
				ConnectivityCheck.isConnectivityOK = true;
			}
			else if (ConnectivityCheck.CheckUpdateServersConnection(UpdaterSettings.updateHostDefaultValue, UpdaterSettings.updateFileDefaultValue))
			{
				// The default host answered, so the default host and file replace the configured
				// ones in settings.
				UpdaterSettings.SetUpdateFile(UpdaterSettings.updateFileDefaultValue);
				UpdaterSettings.SetUpdateHost(UpdaterSettings.updateHostDefaultValue);
				ConnectivityCheck.isConnectivityOK = true;
				UpdateLabel("Found incorect value in settings.ini file now Connectivity Is OK");
			}
			else if (ConnectivityCheck.CheckUpdateServersConnection(UpdaterSettings.GetUpdateAlternativeHost(), UpdaterSettings.GetUpdateFile()))
			{
				// Switches to the alternative host through the variant that skips the ini write,
				// keeping the configured file name.
				UpdaterSettings.SetUpdateHostNoInIWrite(UpdaterSettings.GetUpdateAlternativeHost());
				ConnectivityCheck.isConnectivityOK = true;
			}
			else if (ConnectivityCheck.CheckUpdateServersConnection(UpdaterSettings.updateHostAlternativeDefaultValue, UpdaterSettings.updateFileDefaultValue))
			{
			    UpdaterSettings.SetUpdateHostNoInIWrite(UpdaterSettings.updateHostAlternativeDefaultValue);
				// The default alternative host replaces the configured alternative host, while the
				// active host is changed without an ini write.
				UpdaterSettings.SetUpdateAlternativeHost(UpdaterSettings.updateHostAlternativeDefaultValue);
				ConnectivityCheck.isConnectivityOK = true;
			}
			else
			{
				// No host is reachable, so forced local update mode is switched on both in
				// settings and in isForceLocalUpdateRunning.
				ConnectivityCheck.isConnectivityOK = false;
				UpdateLabel("Problem with Connectivity");
                UpdaterSettings.SetIsForceLocalUpdateEnabled(true);
                isForceLocalUpdateRunning = true;
			}
            initializeInProgress = false;
		}

		public static void InstanceAlreadyRunning()
		{
		}

		[STAThread]
		public static void Main(string[] args)
		{
			// With a zero timeout the wait returns false immediately when another process in the
			// session holds the mutex. This instance then shows only Form1 and exits without
			// loading settings.
			if (mutex.WaitOne(0, false) == false)
			{
                Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new Form1());
			    try { mutex.ReleaseMutex(); } catch {}
				Environment.Exit(0);
			}
            // Only the exact lowercase argument "skipselfupdate" is recognised; other arguments
            // are ignored.
            foreach (string argument in args)
            {
                if (argument == "skipselfupdate") {
                    skipSelfUpdate = true;
                }
            }
			// Settings must be loaded before the clean-up flag and the GUI flag below are read.
			UpdaterSettings.Initialize();
            if (UpdaterSettings.GetCleanOldUpdaterfiles()) CleanOldUpdare();
			// The Flash GUI needs both the setting and a passing isFlashActivexInstalled;
			// otherwise NoFlashGUI is shown. Application.Run blocks until the window closes.
			if (UpdaterSettings.GetIsFlashGUIEnabled()) {
				if (isFlashActivexInstalled())
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new FlashGUI());
				}
				else
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new NoFlashGUI());
				}
			}else{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new NoFlashGUI());
			}
		}

        /// <summary>
        /// The label is stored in every mode but is pushed to NoFlashGUI.reference only when the
        /// Flash GUI is off, so that reference must already be set in that mode.
        /// </summary>
        public static void UpdateLabel(string label)
        {
            curentLabael = label;
            if (UpdaterSettings.GetIsFlashGUIEnabled()) {
                return;
            }
            NoFlashGUI.reference.SetLabel(curentLabael);
        }

        public static void UpdateProgressBar(int progress)
        {
            curentProgress = progress;
            if (UpdaterSettings.GetIsFlashGUIEnabled()) {
                return;
            }
            NoFlashGUI.reference.SetPtogress(curentProgress);
        }

        /// <summary>
        /// Checks files in list order and stops at the first hash mismatch, leaving gameHashCheck
        /// false; when every file matches it ends true. An empty list skips the loop and leaves
        /// gameHashCheck as it was.
        /// </summary>
        public static void GameUpdate()
        {
            UpdateLabel("Game Hash Check in Progress..");
            gameFilesCount = UpdateInformaion.gameUpdateInformationHash.Length-1;
            for (int i = 0; i <= gameFilesCount; i++)
            {
                UpdateLabel("Checking File " + UpdateInformaion.gameUpdateInformationFile[i]);
                // Progress continues on from the self files. With three self files (selfFilesCount
                // 2) and five game files (gameFilesCount 4), i 0 gives 100*2/6 = 33 and i 4 gives
                // 100*6/6 = 100. Math.Max keeps the divisor at least 1.
                UpdateProgressBar(100 * (selfFilesCount+ i) / Math.Max(1, selfFilesCount+ gameFilesCount));
                if (HashCehcks.CheckFile(UpdateInformaion.gameUpdateInformationHash[i], UpdateInformaion.gameUpdateInformationFile[i]))
                {
                    UpdateInformaion.gameHashCheck = true;
                }
                else
                {
                    UpdateInformaion.gameHashCheck = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when skipped, or when every self file hash matches after any downloads.
        /// Otherwise it counts a retry, launches the self-updater executable and ends the process,
        /// so false comes back only from the retry-cap branch.
        /// </summary>
        public static bool SelfUpdate()
        {
		    if (skipSelfUpdate) return true;
            if (UpdaterSettings.GetSelfUpdateRetryes() > UpdaterSettings.GetMaxSelfUpdateRetryes())
            {
                UpdaterSettings.log.Error("!!! We try to Update the Updater " + UpdaterSettings.GetSelfUpdateRetryes() + " times without success. Please resintall updater to correct this problem !!!");
                // Pauses five seconds before reporting failure.
                Thread.Sleep(5000);
                return false;
            }
            UpdateLabel("Self Hash Check Procedure in Progres..");
            selfFilesCount = UpdateInformaion.selfUpdateInformationHash.Length-1;
            for (int i = 0; i <= selfFilesCount; i++)
            {
                UpdateLabel("Checking File " + UpdateInformaion.selfUpdateInformationFile[i]);
                // Self files fill the first part of a shared scale. With selfFilesCount 2 and five
                // game files the divisor is 2+5-1 = 6, so i 2 gives 33, which is where GameUpdate
                // resumes.
                UpdateProgressBar(100 * i / Math.Max(1, selfFilesCount+UpdateInformaion.gameUpdateInformationFile.Length-1));
                if (!HashCehcks.CheckFile(UpdateInformaion.selfUpdateInformationHash[i], UpdateInformaion.selfUpdateInformationFile[i]))
                {
                    // A mismatched file is downloaded only when its path matches
                    // selfUpdaterExecutable used as a regex pattern; other mismatches are left for
                    // CheckAll below.
                    if (Regex.Match(UpdateInformaion.selfUpdateInformationFile[i], UpdaterSettings.selfUpdaterExecutable).Success)
                    {
                        // Any path that resolves outside the working directory is skipped and
                        // marks the self check failed, so the download target stays under that
                        // directory.
                        if (!IsInsideUpdaterDir(UpdateInformaion.selfUpdateInformationFile[i]))
                        {
                            UpdateInformaion.selfHashCheck = false;
                            UpdaterSettings.log.Error("file path outside updater directory::" + UpdateInformaion.selfUpdateInformationFile[i]);
                            continue;
                        }
                        UpdaterSettings.log.Debug("downloading file::" + updateProtocl + "://" + UpdaterSettings.GetUpdateHost() + "/" + UpdateInformaion.selfUpdateInformationFile[i] + "/0x" + UpdateInformaion.selfUpdateInformationHash[i].ToUpper());
                        using (WebClient client = new WebClient())
                        {
                            try
                            {
                                UpdateLabel("Downloading file " + UpdateInformaion.selfUpdateInformationFile[i]);
                                // DownloadFile is synchronous and writes to the file's full path,
                                // resolved against the working directory.
                                client.DownloadFile(updateProtocl+"://" + UpdaterSettings.GetUpdateHost() + "/" + UpdateInformaion.selfUpdateInformationFile[i] + "/0x" + UpdateInformaion.selfUpdateInformationHash[i].ToUpper(), Path.GetFullPath(UpdateInformaion.selfUpdateInformationFile[i]));
                                while (client.IsBusy)
                                {
                                    Thread.Sleep(100);
                                }
                                UpdateInformaion.selfHashCheck = true;
                            }
                            catch (Exception wex)
                            {
                                UpdateInformaion.selfHashCheck = false;
                                UpdateLabel("Error ocured while downloading file" + UpdateInformaion.selfUpdateInformationFile[i]);
                                UpdaterSettings.log.Error("error downloading file::", wex);
                            }
                        }
                    }
                }
            }
            // Rechecks every self file, including those not downloaded, so one remaining mismatch
            // anywhere triggers the self-updater.
            if (HashCehcks.CheckAll(UpdateInformaion.selfUpdateInformationHash, UpdateInformaion.selfUpdateInformationFile)){
                // Success resets the retry count.
                UpdaterSettings.selfUpdateRetryes = 0;
                return true;
            }
            // Incremented before the process exits; the cap checks above and in StartUpdateProcess
            // compare against this count.
            UpdaterSettings.selfUpdateRetryes++;
            UpdaterSettings.log.Error("starting Self Updater....");
            // Starts the self-updater from the working directory, releases the mutex so that
            // instance can take it, then exits; the lines after Environment.Exit do not run.
            System.Diagnostics.Process.Start(Path.GetFullPath(UpdaterSettings.selfUpdaterExecutable));
            try { mutex.ReleaseMutex(); } catch {}
            Environment.Exit(0);
            Application.Exit();
            return false;
        }

        /// <summary>
        /// Compares full paths against a base that ends in a separator. A base of C:\Upd therefore
        /// accepts C:\Upd\a.exe but rejects C:\Updater\a.exe. The comparison ignores case, and a
        /// path that GetFullPath rejects counts as outside.
        /// </summary>
        private static bool IsInsideUpdaterDir(string file)
        {
            string baseDir = Path.GetFullPath(".");
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            try
            {
                return Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing until Initialize has set isConnectivityOK.
        /// </summary>
        public static void StartUpdateProcess() {
            if (!ConnectivityCheck.isConnectivityOK) {
                return;
            }
            UpdateLabel("Alayzing Update File Content");
            updateFileContent = Http.HttpRead(updateProtocl, UpdaterSettings.GetUpdateHost(), UpdaterSettings.GetUpdateFile(), UpdaterSettings.GetUpdateFile(), true);
            // A valid list runs the self-update loop before GameUpdate; an invalid list switches
            // on forced local update instead.
            if (UpdateInformaion.AlayzeUpdateFileContent(updateFileContent))
            {
                UpdaterSettings.log.Debug("We have a valid update information");
                // Ends when SelfUpdate returns true or the retry cap is exceeded. A SelfUpdate
                // that cannot verify its files ends the process rather than returning, so each
                // process runs the body about once.
                while(true)
                {
                    UpdaterSettings.log.Debug("Self update retry ::" + UpdaterSettings.selfUpdateRetryes);
                    if (UpdaterSettings.GetSelfUpdateRetryes() > UpdaterSettings.GetMaxSelfUpdateRetryes())
                    {
                        // Past the cap the user is warned and the game update goes on with the
                        // current updater.
                        MessageBox.Show("We have  try to Update the Updater " + UpdaterSettings.GetSelfUpdateRetryes() + " times without success.\n Please resintall updater to correct this problem !\n Click Ok to continue with Game update","Error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
                        UpdaterSettings.log.Error("!!! We try to Update the Updater " + UpdaterSettings.GetSelfUpdateRetryes() + " times without success. Please resintall updater to correct this problem !!!");
                        break;
                    }
                    if (SelfUpdate())
                    {
                        break;
                    }
                    UpdaterSettings.log.Debug("Self update retry ::" + UpdaterSettings.selfUpdateRetryes);
                }
                GameUpdate();
            }
            else
            {
                UpdaterSettings.SetIsForceLocalUpdateEnabled(true);
            }
            // The torrent fallback runs after a game hash mismatch, and also after an invalid list
            // whenever gameHashCheck is still false from earlier.
            if (!UpdateInformaion.gameHashCheck)
            {
                StartTorrent();
            }
        }

        public static void StartTorrent()
        {
            UpdateLabel("Update in Progress...");
            // Creates a client only while torrentClientState is false, so repeated calls do not
            // start a second one.
            if (!UpdaterTorrentClient.torrentClientState)
            {
                new UpdaterTorrentClient();
            }
        }

        /// <summary>
        /// Shuts down the Flash GUI and the torrent client, ignoring their errors, then launches
        /// the game from GameClientDir/gameName and exits. It returns false only when that
        /// executable is missing.
        /// </summary>
        public static bool StartGame()
        {
            try
            {
                FlashGUI.shutdown();
            }
            catch
            {

            }
            try
            {
                UpdaterTorrentClient.shutdown();
            }
            catch
            {

            }
            if (File.Exists(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName + "/" + UpdaterSettings.gameClientExecutable)))
            {
                System.Diagnostics.Process.Start(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName + "/" + UpdaterSettings.gameClientExecutable));
                try { mutex.ReleaseMutex(); } catch {}
                Environment.Exit(0);
                Application.Exit();
            }
            return false;
        }

        public static void ExitGame()
        {
            // Releasing a mutex this thread does not hold throws, and that error is ignored before
            // the process ends.
            try { mutex.ReleaseMutex(); } catch { }
            Environment.Exit(0);
            Application.Exit();
        }

        public static void ConfigUpdater()
        {
            UpdaterSettings.log.Debug("Show config form");
            FormConfig configForm = new FormConfig();
            // ShowDialog blocks the caller until the form closes.
            configForm.ShowDialog();
        }

        /// <summary>
        /// Loads an update list from a local file instead of the server. A read failure is shown on
        /// the label and ends the method.
        /// </summary>
        public static void StartLocalUpdate(string filename)
        {
            try
            {
                StreamReader streamReader = new StreamReader(filename);
                updateFileContent = streamReader.ReadToEnd();
                streamReader.Close();
            }
            catch (Exception ex)
            {
                UpdateLabel("Error in ForceLocalUpdate  cant read from file:" + filename);
                UpdaterSettings.log.Error("Error in ForceLocalUpdate  cant read from file:" + filename, ex);
                return;
            }
            if (UpdateInformaion.AlayzeUpdateFileContent(updateFileContent))
            {
                UpdaterSettings.log.Debug("Force Local update :: We have a valid update information");

                // Only the non-Flash GUI is told to start the local update; in Flash mode a valid
                // file is parsed and nothing further happens here.
                if (!UpdaterSettings.GetIsFlashGUIEnabled())
                {
                    NoFlashGUI.reference.StartLocalUpdate();
                }
            }
            else
            {
                UpdaterSettings.log.Error("Error Force Local Update invalid update file. Please chose valid update file");
                UpdateLabel("Error Force Local Update invalid update file. Please chose valid update file");
            }
        }

        /// <summary>
        /// Moves the old layout under GameClientDir into a gameName subfolder. It creates the
        /// folder, moves the data directory and the game executable into it, and deletes the
        /// executable copy left inside the moved data directory. It then removes old helper files
        /// from the working directory. Each step has its own try, so a missing file only logs a
        /// warning and later steps still run.
        /// </summary>
        public static void CleanOldUpdare()
        {
            if (!Directory.Exists(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName))) {
                Directory.CreateDirectory(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName));
            }
            try {
				Directory.Move(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameClientDataDir), Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName + "/" + UpdaterSettings.gameClientDataDir));
            } catch(Exception warn) {
                UpdaterSettings.log.Warn(" CleanOldUpdater Warn  moving gamdata files to new directory",warn);
            }
            try {
				File.Move(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameClientExecutable), Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName + "/" + UpdaterSettings.gameClientExecutable));
            } catch(Exception warn) {
                UpdaterSettings.log.Warn(" CleanOldUpdater Warn  moving GameExecutables file to new directory",warn);
            }
            try {
				File.Delete(Path.GetFullPath(UpdaterSettings.GetGameClientDir() + "/" + UpdaterSettings.gameName + "/" + UpdaterSettings.gameClientDataDir + "/" + UpdaterSettings.gameClientExecutable));
            } catch(Exception warn) {
                UpdaterSettings.log.Warn(" CleanOldUpdater Warn  deleting  GameExecutables file from GAR_DATA/gar.exe",warn);
            }
            try {
                // The existence check uses the full path and Delete uses the relative name; both
                // resolve against the working directory.
                if (File.Exists(Path.GetFullPath("aria2cgar.exe")))File.Delete("aria2cgar.exe");
            } catch(Exception warn) {
                UpdaterSettings.log.Warn("CleanOldUpdater Warn  deleting aria2cgar.exe files from Updater dir",warn);
            }
            try {
                if (File.Exists(Path.GetFullPath("errorcodes.ini"))) File.Delete("errorcodes.ini");
            } catch(Exception warn) {
                UpdaterSettings.log.Warn("CleanOldUpdater Warn  deleting errorcodes.ini files from Updater dir",warn);
            }
            try {
                if (File.Exists(Path.GetFullPath("debug.log")))File.Delete("debug.log");
            } catch(Exception warn) {
                UpdaterSettings.log.Warn("CleanOldUpdater Warn  deleting debug.log files from Updater dir",warn);
            }
            try {
                if (File.Exists(Path.GetFullPath("error.log"))) File.Delete("error.log");
            } catch(Exception warn) {
                UpdaterSettings.log.Warn("CleanOldUpdater Warn  deleting error.log files from Updater dir",warn);
            }
            try {
                if (File.Exists(Path.GetFullPath("miniupnp.exe"))) File.Delete("miniupnp.exe");
            } catch(Exception warn) {
                UpdaterSettings.log.Warn("CleanOldUpdater Warn  deleting miniupnp.exe files from Updater dir",warn);
            }
            // Writes the clean-up flag back to settings after all steps, whatever warnings
            // occurred.
            UpdaterSettings.SetCleanOldUpdaterfiles(true);
        }
	}
}
