/*
 * Keeps the updater's settings in static fields backed by settings.ini, read and written through a
 * single INIFile instance. Each setting has a default value, a key name and one of three sections.
 * Initialize either loads all twelve keys with ReadAllSettings or, when the file is missing or
 * unreadable, writes every default with WriteDefaultSettings and reloads. Getters return the
 * cached fields without reading the file, while each Set method changes its field first and then
 * writes and flushes the new value at once. Until Initialize has run, the cached fields hold only
 * their type defaults, such as null hosts and a zero retry maximum.
 */
#region - Using Area -


using System;
using System.IO;
using System.Linq;


#endregion - Using Area -

namespace Updater
{
    public class UpdaterSettings
    {
        #region Variables

        //ini Handling File
        public static string settingsFile = "settings.ini";
        /// <summary>
        /// Shared handle used by ReadAllSettings and by every ReadIni and WriteIni call; it is
        /// created on first use of the class with the relative name held in settingsFile.
        /// </summary>
        private static INIFile IniSettingsFile = new INIFile(settingsFile,true);

        //Updater common Studd
        public static string logFileName = "//log.txt";
        public static string logFileFormat = "%date %5level %logger [%2thread]  %message  (Class=%logger{1}::Method=%method:line=%line location=%l) %property{auth}  %n";

        // Game Folder area
        //Game Client Dir for Manual Updaating
        public static string gameClientDirDefaultValue = "..";

        //Log Level & Debug
        public static string loglevelDefaultValue = "Error";

        //Remote Console Settings
        public static bool rpcListenAllDefaultValue = false;

        //0 for Random activation 
        public static int aria2cTorrentPortDefaultValue = 0;

        //Enable By Default Nat Mapping
        public static bool isUpnpNatMappingEnabledDefaultValue = true;

        //max upload speed default 0 for unlimited
        public static int maxOverallUploadLimitDefaultValue = 0;

        //max download speed default 0 for unlimited
        public static int maxOverallDownloadLimitDefaultValue = 0;

        //Update Area
        //All Platforms
        public static string updateHostDefaultValue = "update.game-updates.example";

        //All platforms
        public static string updateHostAlternativeDefaultValue = "alternativeupdate.game-updates.example";

        //All Platforms
        public static string updateFileDefaultValue = "update.sha1";

        //Flash GUI Enabled
        public static bool isFlashGUIEnabledDefaultValue = true;

        //Force Local Update Enabled
        public static bool forceLocalUpdateEnabledDefaultValue = false;

        //Self Update Retryes max
        public static int maxSelfUpdateRetryesDefaultValue = 10;
       

        //Default Ini Sections
        public static string IniFileDownloadSectionDefaultName = "P2P";
        /// <summary>
        /// As ReadAllSettings and WriteDefaultSettings use them, the Paths section holds only
        /// gameClientDir. The download section holds the torrent port, UPnP flag and the two speed
        /// limits. Common holds the log level, both hosts, the update file name, the GUI flag, the
        /// force-local flag and the retry maximum.
        /// </summary>
        public static string IniFilePathsSectionDefaultName = "Paths";
        public static string IniFileCommonSectionDefaultName = "Common";

        //gameclientDir
        public static string gameClientDirDefaultKeyName = "gameClientDir";
        //loglevel studds
        public static string loglevelDefaultKeyName = "loglevel";

        //Torrent Port
        public static string aria2cTorrentPortDefaultKeyName = "TorrentPort";

        //Enable Nat Mapping
        public static string isUpnpNatMappingEnabledDefaultKeyName = "isUpnpNatMappingEnabled";

        //Max overall upload speed
        public static string maxOverallUploadLimitDefaultKeyName = "maxOverallUploadLimit";

        //Max overall download speed
        public static string maxOverallDownloadLimitDefaultKeyName = "maxOverallDownloadLimit";

        //update Host , All Platforms
        public static string updateHostDefaultKeyName = "updateHost";

        //update Alternative Host , All Platforms
        public static string updateHostAlternativeDefaultKeyName = "updateAlternativeHost";

        //update File , All Platforms
        public static string updateFileDefaultKeyName = "updateFile";

        //Flash GUI
        public static string isFlashGUIEnabledDefaultKeyName = "isFlashGUIEnabled";

        //Force Local Update
        public static string forceLocalUpdateEnabledDefaultKeyName = "forceLocalUpdateEnabled";

        //Max Retryes for Self Update
        public static string maxSelfUpdateRetryesDefaultKeyName = "MaxSelfUpdateRetryes";

        //Torrent Port Range
        public static int randomTorrentPortMinValue = 49152;
        /// <summary>
        /// Random.Next treats this bound as exclusive, so GetAria2cTorrentPort picks ports from
        /// 49152 to 65334.
        /// </summary>
        public static int randomTorrentPortMaxValue = 65335;

        //garclient studds 
        private static string gameClientDir;

        //updater studds 
        public static string gameClientExecutable =   "GALLAVO.exe"; 
        public static  string gameClientDataDir = "GALLAVO_Data";
        /// <summary>
        /// Program.Main starts this file with the skipselfupdate argument after the self-update
        /// pass.
        /// </summary>
        public static  string updaterExecutable = "GALLAVOUpdater.exe"; 
        /// <summary>
        /// Program.SelfUpdate never downloads a file with this name, even when its hash check
        /// fails.
        /// </summary>
        public static  string selfUpdaterExecutable = "GarriVia.exe"; 

        private static string loglevel;

        public static string curentLabael = "";
        public static int curentProgress = 0;



        /// <summary>
        /// Cached copies of settings.ini values, filled by ReadAllSettings and changed by the Set
        /// methods; the getters return them without reading the file again.
        /// </summary>
        private static int aria2cTorrentPort;
        private static bool isUpnpNatMappingEnabled;

        private static int maxOverallUploadLimit;
        private static int maxOverallDownloadLimit;

        //Update Vars
        public static int recheckInterval =20;

        private static string updateHost;
        private static string updateAlternativeHost;
        private static string updateFile;
        private static bool isFlashGUIEnabled;

        private static bool forceLocalUpdateEnabled;
        private static int maxSelfUpdateRetryes;
        /// <summary>
        /// Kept only in memory: Program.SelfUpdate resets it to 0 on success and increments it on
        /// failure. ReadAllSettings and WriteDefaultSettings never touch it, so every process run
        /// starts at 0.
        /// </summary>
        public static int selfUpdateRetryes = 0;
        #endregion Variables

        #region methods
        #region LoggingMethods
        ///<summary>
        ///This method logs to various outputs
        ///</summary>
        public static void log(string text)
        {
            // Output goes only to the console; logFileName and loglevel play no part here.
            System.Console.WriteLine(text);
        }

        #endregion LoggingMethods
        #region GetSetMethods

        /// <summary>
        /// Gets MaxSelfUpdateRetryes from settings.ini
        /// </summary>
        public static int GetMaxSelfUpdateRetryes()
        {
            // Callers compare the retry counter to this value with a strict >, so the default of
            // 10 allows eleven failed attempts before giving up.
            return maxSelfUpdateRetryes;
        }

        /// <summary>
        /// Returns forceLocalUpdate from settings.ini
        /// </summary>
        public static bool GetIsForceLocalUpdateEnabled()
        {
            return forceLocalUpdateEnabled;
        }

        /// <summary>
        /// Sets and writes to  settings.ini forceLocalUpdate 
        /// </summary>
        public static bool SetIsForceLocalUpdateEnabled(bool forceLocal)
        {
            // Every setter follows this order: the cached field changes first, then the value is
            // written. If writing fails, the setter returns false, but the new value stays in
            // memory for this run even though settings.ini keeps the old one.
            forceLocalUpdateEnabled = forceLocal;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, forceLocalUpdateEnabledDefaultKeyName, forceLocalUpdateEnabled);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns is Flash GUI Enabled from settings.ini
        /// </summary>
        public static bool GetIsFlashGUIEnabled()
        {
            return isFlashGUIEnabled;
        }

        /// <summary>
        /// Returns LogLevel from settings.ini
        /// </summary>
        public static string GetLogLevel()
        {
            return loglevel;
        }




        /// <summary>
        ///Sets and write to setings.ini maxOverallUploadLimit 
        /// </summary>
        ///<param name="speed">in the form 32k or 1M for unlimited value choose 0</param>
        public static bool SetMaxOverallUploadLimit(int speed)
        {
            // Stored as a plain integer under the download section; 0 is the unlimited default.
            maxOverallUploadLimit = speed;
            try
            {
                return WriteIni(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimit);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        ///Sets and write to  settings.ini maxOverallDownloadLimit 
        /// </summary>
        ///<param name="speed">in the form 32k or 1M for unlimited value choose 0</param>
        public static bool SetMaxOverallDownloadLimit(int speed)
        {
            maxOverallDownloadLimit = speed;
            try
            {
                return WriteIni(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimit);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        ///Sets and write to  settings.ini updateHost 
        /// </summary>
        ///<param name="newUpdateHost">the new Host (without trailing slashes) ex: newupdate.domain.example</param>
        public static bool SetUpdateHost(string newUpdateHost)
        {
            updateHost = newUpdateHost;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateHostDefaultKeyName, updateHost);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        ///Sets and write to  settings.ini updateAlternativeHost 
        /// </summary>
        ///<param name="newUpdateHost">the new Host (without trailing slashes) ex: newupdate.domain.example</param>
        public static bool SetUpdateAlternativeHost(string newUpdateHost)
        {
            updateAlternativeHost = newUpdateHost;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateAlternativeHost);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        ///Sets and write to  settings.ini updateFile 
        /// </summary>
        ///<param name="newUpdateFile"> new Update File ex: update.sha1</param>
        public static bool SetUpdateFile(string newUpdateFile)
        {
            updateFile = newUpdateFile;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFile);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        ///Returns Update Host 
        /// </summary>
        public static string GetUpdateHost()
        {
            // Returns null until Initialize has loaded or written the settings.
            return updateHost;
        }

        /// <summary>
        ///Returns  Alternative Update Host 
        /// </summary>
        public static string GetUpdateAlternativeHost()
        {
            return updateAlternativeHost;
        }

        /// <summary>
        ///Returns Update File
        /// </summary>
        public static string GetUpdateFile()
        {
            return updateFile;
        }


        /// <summary>
        ///Get isUpnpNatMappingEnabled for settings.ini
        /// </summary>
        public static bool GetIsUpnpNatMappingEnabled()
        {
            return isUpnpNatMappingEnabled;
        }

        /// <summary>
        ///Get maxOverallUploadLimit from settings.ini
        /// </summary>
        public static int GetMaxOverallUploadLimit()
        {
            return maxOverallUploadLimit;
        }

        /// <summary>
        ///Get maxOverallDownloadLimit from settings.ini
        /// </summary>
        public static int GetMaxOverallDownloadLimit()
        {
            return maxOverallDownloadLimit;
        }
        /// <summary>
        /// Gets the number of SelfUpdateRetryes
        /// </summary>
        public static int GetSelfUpdateRetryes()
        {
            return selfUpdateRetryes;
        }

        /// <summary>
        ///Sets and write to  settings.ini maxSelfUpdateRetryes 
        /// </summary>
        ///<param name="maxRetryes">maximum number of self update retries</param>
        public static bool SetMaxSelfUpdateRetryes(int maxRetryes)
        {
            // Unlike the other setters, this one reports true whenever no exception escapes. The
            // bool returned by WriteIni is not used, and a second Flush follows the one inside
            // WriteIni.
            maxSelfUpdateRetryes = maxRetryes;
            try
            {
                WriteIni(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryes);
                IniSettingsFile.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the file name of the Settings File
        /// </summary>
        public static string GetSettingsFileName()
        {
            // GetFileName drops any directory part of settingsFile; with the plain name
            // settings.ini it returns the name unchanged.
            return System.IO.Path.GetFileName(settingsFile);
        }
        /// <summary>
        /// Returns in Absolute Path the Settings File
        /// </summary>
        public static string GetSettigsFilePath()
        {
            return System.IO.Path.GetFullPath(settingsFile);
        }
        public static string GetGameClientDir()
        {
            return System.IO.Path.GetFullPath(gameClientDir);
        }
        public static string GetRelativeGameClientDir()
        {
            // Returns the value exactly as stored in settings.ini, for example "..", without
            // resolving it.
            return gameClientDir;
        }

        #endregion GetSetMethods
        #region ReadWriteMethods

        /// <summary>
        /// Initialize the Settings
        /// </summary>
        public static void Initialize()
        {
            // If the file exists but any read throws, all twelve defaults overwrite it, which also
            // reloads the fields. If the file is absent, the defaults are written and then read
            // back.
            if (Exists())
            {
                if (!ReadAllSettings())
                {
                    WriteDefaultSettings();
                }
            }
            else
            {
                WriteDefaultSettings();
                ReadAllSettings();
            }
        }

        public static bool Exists()
        {
            // Checks the absolute path from GetSettigsFilePath, so the answer depends on the
            // current directory.
            if (File.Exists(UpdaterSettings.GetSettigsFilePath()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Each GetValue call passes the matching default as the fallback. If one read throws, the
        /// method returns false; fields read before it keep their new values and later fields stay
        /// unchanged.
        /// </summary>
        private static bool ReadAllSettings()
        {
            try
            {
                gameClientDir = IniSettingsFile.GetValue(IniFilePathsSectionDefaultName, gameClientDirDefaultKeyName, gameClientDirDefaultValue);

                aria2cTorrentPort = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, aria2cTorrentPortDefaultKeyName, aria2cTorrentPortDefaultValue);
                isUpnpNatMappingEnabled = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, isUpnpNatMappingEnabledDefaultKeyName, isUpnpNatMappingEnabledDefaultValue);
                maxOverallUploadLimit = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimitDefaultValue);
                maxOverallDownloadLimit = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimitDefaultValue);
                loglevel = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, loglevelDefaultKeyName, loglevelDefaultValue);
                updateHost = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, updateHostDefaultKeyName, updateHostDefaultValue);
                updateAlternativeHost = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateHostAlternativeDefaultValue);
                updateFile = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFileDefaultValue);
                isFlashGUIEnabled = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, isFlashGUIEnabledDefaultKeyName, isFlashGUIEnabledDefaultValue);
                forceLocalUpdateEnabled = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, forceLocalUpdateEnabledDefaultKeyName, forceLocalUpdateEnabledDefaultValue);
                maxSelfUpdateRetryes = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryesDefaultValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// get aria2cTorrentPort from settings.ini
        /// </summary>
        public static int GetAria2cTorrentPort()
        {
            // A stored port of 0 means pick one at random in the range 49152 to 65334. The pick is
            // cached in the field, so later calls in the same run return the same port, but it is
            // never written to settings.ini.
            if (aria2cTorrentPort == aria2cTorrentPortDefaultValue)
            {
                Random randomPort = new Random();
                aria2cTorrentPort = randomPort.Next(randomTorrentPortMinValue, randomTorrentPortMaxValue);
            }
            return aria2cTorrentPort;
        }

        /// <summary>
        /// Overwrites all twelve keys with their defaults; each WriteIni call flushes on its own.
        /// The final Flush and ReadAllSettings bring the cached fields in line with the file. Only
        /// an exception makes this return false; the bool from each WriteIni is not checked.
        /// </summary>
        public static bool WriteDefaultSettings()
        {
            try
            {
                    WriteIni(IniFilePathsSectionDefaultName, gameClientDirDefaultKeyName, gameClientDirDefaultValue);
                    WriteIni(IniFileDownloadSectionDefaultName, aria2cTorrentPortDefaultKeyName, aria2cTorrentPortDefaultValue);
                    WriteIni(IniFileDownloadSectionDefaultName, isUpnpNatMappingEnabledDefaultKeyName, isUpnpNatMappingEnabledDefaultValue);
                    WriteIni(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimitDefaultValue);
                    WriteIni(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimitDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, loglevelDefaultKeyName, loglevelDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, updateHostDefaultKeyName, updateHostDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateHostAlternativeDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFileDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, isFlashGUIEnabledDefaultKeyName, isFlashGUIEnabledDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, forceLocalUpdateEnabledDefaultKeyName, forceLocalUpdateEnabledDefaultValue);
                    WriteIni(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryesDefaultValue);
                    IniSettingsFile.Flush();
                    ReadAllSettings();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Pass-through readers; the type of the default value picks the overload. For example,
        /// ReadIni("Common", "MaxSelfUpdateRetryes", 10) calls the int version and returns an int.
        /// </summary>
        public static string ReadIni(string Section, string key, string defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }
        public static int ReadIni(string Section, string key, int defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }
        public static bool ReadIni(string Section, string key, bool defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }
        public static double ReadIni(string Section, string key, double defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }

        /// <summary>
        /// Every write flushes at once, so the file on disk is updated on each call. An exception
        /// from SetValue is not caught here. This string overload turns any Flush exception into
        /// false.
        /// </summary>
        public static bool WriteIni(string Section, string key, string value)
        {
            IniSettingsFile.SetValue(Section, key, value);
            try
            {
                IniSettingsFile.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The int, bool and double overloads catch only UnauthorizedAccessException from Flush,
        /// such as a read-only settings.ini. Other exceptions reach the caller, and the Set methods
        /// turn them into false.
        /// </summary>
        public static bool WriteIni(string Section, string key, int value)
        {
            IniSettingsFile.SetValue(Section, key, value);
            try
            {
                IniSettingsFile.Flush();
                return true;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
        public static bool WriteIni(string Section, string key, bool value)
        {
            IniSettingsFile.SetValue(Section, key, value);
            try
            {
                IniSettingsFile.Flush();
                return true;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
        public static bool WriteIni(string Section, string key, double value)
        {
            IniSettingsFile.SetValue(Section, key, value);
            try
            {
                IniSettingsFile.Flush();
                return true;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
        #endregion ReadWriteMethods

        #endregion methods
    }
}
