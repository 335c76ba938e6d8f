using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Reflection;

namespace Updater
{
    public class UpdaterSettings
    {
        public static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public static string settingsFile = "settings.ini";
        private static INIFile IniSettingsFile = new INIFile(settingsFile, true);
        public static string logFileName = "log.txt";
        public static string logFileFormat = "%date %5level %logger [%2thread]  %message  (Class=%logger{1}::Method=%method:line=%line location=%l) %property{auth}  %n";
        //default all values
        public static string gameClientDirDefaultValue = @"..";
        public static string loglevelDefaultValue = "Error";
        public static bool rpcListenAllDefaultValue = false;
        public static int aria2cTorrentPortDefaultValue = 0; //0=disabled-> random port
        public static bool isUpnpNatMappingEnabledDefaultValue = true;
        public static int maxOverallUploadLimitDefaultValue = 0; // by default is no limited
        public static int maxOverallDownloadLimitDefaultValue = 0; // by default is no limited
        public static string updateHostDefaultValue = "update.launcher.example";
        public static string updateHostAlternativeDefaultValue = "alternativeupdate.launcher.example";
        public static string updateFileDefaultValue = "update.sha1";
        public static bool isFlashGUIEnabledDefaultValue = true;
        public static bool forceLocalUpdateEnabledDefaultValue = false;
        public static int maxSelfUpdateRetryesDefaultValue = 10;
        public static bool cleanOldUpdaterfilesDefaultValue = true;

        public static string IniFileDownloadSectionDefaultName = "P2P";
        public static string IniFilePathsSectionDefaultName = "Paths";
        public static string IniFileCommonSectionDefaultName = "Common";

        public static string gameClientDirDefaultKeyName = "gameClientDir";
        public static string loglevelDefaultKeyName = "loglevel";
        public static string aria2cTorrentPortDefaultKeyName = "TorrentPort";
        public static string isUpnpNatMappingEnabledDefaultKeyName = "isUpnpNatMappingEnabled";
        public static string maxOverallUploadLimitDefaultKeyName = "maxOverallUploadLimit";
        public static string maxOverallDownloadLimitDefaultKeyName = "maxOverallDownloadLimit";
        public static string updateHostDefaultKeyName = "updateHost";
        public static string updateHostAlternativeDefaultKeyName = "updateAlternativeHost";
        public static string updateFileDefaultKeyName = "updateFile";
        public static string isFlashGUIEnabledDefaultKeyName = "isFlashGUIEnabled";
        public static string forceLocalUpdateEnabledDefaultKeyName = "forceLocalUpdateEnabled";
        public static string maxSelfUpdateRetryesDefaultKeyName = "MaxSelfUpdateRetryes";
        public static string cleanOldUpdaterfilesDefaultKeyName = "cleanOldUpdaterfiles";
        public static int randomTorrentPortMinValue = 49152;
        public static int randomTorrentPortMaxValue = 65335;

        //game specific constants
        public static string gameClientExecutable = "GALLAVO.exe";
        public static string gameName = "GALLAVO";
        public static string gameClientDataDir = "GALLAVO_Data";
        public static string updaterExecutable = "ObleVia.exe";
        public static string selfUpdaterExecutable = "GarriVia.exe";
        public static string flashGUIfile = "GALLAVOLauncher.swf";
        public static string curentLabael = "";
        public static int curentProgress = 0;
        public static int recheckInterval = 20;
        public static string oldgameClientDataDir = gameClientDirDefaultValue + "/" + gameClientDataDir;

        //log values
        private static string gameClientDir;
        private static string loglevel;
        //torrent
        private static int aria2cTorrentPort;
        private static bool forceLocalUpdateEnabled=false;
        private static bool isUpnpNatMappingEnabled;
        private static int maxOverallUploadLimit;
        private static int maxOverallDownloadLimit;
        //Http
        private static string updateHost;
        private static string updateAlternativeHost;
        private static string updateFile;
        private static bool isFlashGUIEnabled;
        private static int maxSelfUpdateRetryes;
        public static int selfUpdateRetryes =0;
        public static string realseNotes = "http://update.launcher.example/media/updates_.xml";
        private static bool cleanOldUpdaterfiles = true;


        public UpdaterSettings()
        {
        }

        /// <summary>
        /// 
        /// Allow to chage log level even writa value is iti file or not
        /// </summary>
        /// <param name="logLevelValue">log level to be set</param>
        /// <param name="writeToSettingsFile">boolean to write to setting file or not</param>
        public static void ChangeLogLevel(String logLevelValue, Boolean writeToSettingsFile)
        {
            switch (logLevelValue)
            {
                case "Off":
                    ((Logger)log.Logger).Level = Level.Off;
                    break;
                case "Severe":
                    ((Logger)log.Logger).Level = Level.Severe;
                    break;
                case "Error":
                    ((Logger)log.Logger).Level = Level.Error;
                    break;
                case "Warn":
                    ((Logger)log.Logger).Level = Level.Warn;
                    break;
                case "Info":
                    ((Logger)log.Logger).Level = Level.Info;
                    break;
                case "Debug":
                    ((Logger)log.Logger).Level = Level.Debug;
                    break;
                case "Trace":
                    ((Logger)log.Logger).Level = Level.Trace;
                    break;
                case "All":
                    ((Logger)log.Logger).Level = Level.All;
                    break;
                case "Alert":
                    ((Logger)log.Logger).Level = Level.Alert;
                    break;
                case "Critical":
                    ((Logger)log.Logger).Level = Level.Critical;
                    break;
                case "Emergency":
                    ((Logger)log.Logger).Level = Level.Emergency;
                    break;
                case "Fatal":
                    ((Logger)log.Logger).Level = Level.Fatal;
                    break;
                case "Finest":
                    ((Logger)log.Logger).Level = Level.Finest;
                    break;
                case "Finer":
                    ((Logger)log.Logger).Level = Level.Finer;
                    break;
                case "Fine":
                    ((Logger)log.Logger).Level = Level.Fine;
                    break;
                case "Verbose":
                    ((Logger)log.Logger).Level = Level.Verbose;
                    break;
                case "Log4Net_Debug":
                    ((Logger)log.Logger).Level = Level.Log4Net_Debug;
                    break;
                default:
                    ((Logger)log.Logger).Level = Level.Error;
                    break;



            }
            loglevel = logLevelValue;
            if (writeToSettingsFile)
            {
                WriteIni(IniFileCommonSectionDefaultName, loglevelDefaultKeyName, loglevel);
                log.Debug("Change log Level to::"+ loglevel + ":: and  write to settings file");
            }
            else {
                log.Debug("Change log Level to::" + loglevel + ":: whitout  write to settings file");
            }
            
        }

        /// <summary>
        /// 
        /// Create a file appender for log purposes
        /// </summary>
        /// <returns>file appender</returns>
        private static FileAppender GetFileAppender() {
            FileAppender fileAppender = new FileAppender();
            fileAppender.Name = "File";
            fileAppender.AppendToFile = true;
            fileAppender.File = logFileName;
            fileAppender.Layout = new PatternLayout(logFileFormat);
            fileAppender.Threshold = Level.All;
            fileAppender.ActivateOptions();
            return fileAppender;
        }

        /// <summary>
        /// 
        /// Create a Console appender for log purposes
        /// </summary>
        /// <returns>Console appender</returns>
        private static ConsoleAppender GetConsoleAppender()
        {
            ConsoleAppender consoleAppender = new ConsoleAppender();
            consoleAppender.Name = "Console";
            consoleAppender.Layout = new PatternLayout(logFileFormat);
            consoleAppender.Threshold = Level.Error;
            consoleAppender.ActivateOptions();
            return consoleAppender;
        }

        /// <summary>
        /// 
        /// Cofigures log framework
        /// </summary>
        private static void ConfigureLog() {
            Logger rootLogger = ((Hierarchy)LogManager.GetRepository()).Root;
            rootLogger.AddAppender(GetFileAppender());
            rootLogger.Repository.Configured = true;
        }

        /// <summary>
        /// 
        /// Get current self update retry count
        /// </summary>
        /// <returns> return current self update retry count</returns>
        public static int GetSelfUpdateRetryes()
        {
            return selfUpdateRetryes;
        }

        public static bool GetCleanOldUpdaterfiles()
        {
            return cleanOldUpdaterfiles;
        }

        public static void SetCleanOldUpdaterfiles(bool setClean)
        {
            cleanOldUpdaterfiles = setClean;
            WriteIni(IniFileCommonSectionDefaultName, cleanOldUpdaterfilesDefaultKeyName, cleanOldUpdaterfiles);
        }

        public static int GetMaxSelfUpdateRetryes() {
            

            if (maxSelfUpdateRetryes < 0 || maxSelfUpdateRetryes > maxSelfUpdateRetryesDefaultValue)
            {
                maxSelfUpdateRetryes = maxSelfUpdateRetryesDefaultValue;
            }
            return maxSelfUpdateRetryes;
        }

        public static bool GetIsForceLocalUpdateEnabled()
        {
            return forceLocalUpdateEnabled;
        }

        public static bool SetIsForceLocalUpdateEnabled(bool forceLocal)
        {
            forceLocalUpdateEnabled = forceLocal;
            return true;
        }

        public static bool GetIsFlashGUIEnabled()
        {
            return isFlashGUIEnabled;
        }

        public static bool SetIsFlashGUIEnabled(bool flash) {
            isFlashGUIEnabled = flash;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, isFlashGUIEnabledDefaultKeyName, isFlashGUIEnabled);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }

        public static bool SetIsFlashGUIEnabledNoIniFileWrite(bool flash)
        {
            isFlashGUIEnabled = flash;
            try
            {
                return true;
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }


        /// <summary>
        /// 
        /// Get log Leve Value
        /// </summary>
        /// <returns>Log Level Value(default error value)</returns>
        public static string GetLogLevel()
        {
            return loglevel;
        }

        /// <summary>
        /// 
        /// Set maximal upload limit in bytes/s
        /// </summary>
        /// <param name="speed">maximal upload limit</param>
        /// <returns> true on succes and flase on failure</returns>
        public static bool SetMaxOverallUploadLimit(int speed)
        {
            maxOverallUploadLimit = speed;
            try
            {
                return WriteIni(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimit);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }

        /// <summary>
        /// 
        /// Set maximal download limit in bytes/s
        /// </summary>
        /// <param name="speed">maximal download limit</param>
        /// <returns> true on succes and flase on failure</returns>
        public static bool SetMaxOverallDownloadLimit(int speed)
        {
            maxOverallDownloadLimit = speed;
            try
            {
                return WriteIni(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimit);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }


        /// <summary>
        /// 
        /// Change update host for settings file
        /// </summary>
        /// <param name="newUpdateHost"> update host</param>
        /// <returns>true on succes falase on failure</returns>
        public static bool SetUpdateHost(string newUpdateHost)
        {
            updateHost = newUpdateHost;            
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateHostDefaultKeyName, updateHost);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }


        /// <summary>
        /// 
        /// Change update host for settings file no file write
        /// </summary>
        /// <param name="newUpdateHost"> update host</param>
        public static void SetUpdateHostNoInIWrite(string newUpdateHost)
        {
            updateHost = newUpdateHost;

        }

        /// <summary>
        /// 
        /// Change update host for settings file
        /// </summary>
        /// <param name="newUpdateHost"> alternative update host</param>
        /// <returns>true on succes falase on failure</returns>
        public static bool SetUpdateAlternativeHost(string newUpdateHost)
        {
            updateAlternativeHost = newUpdateHost;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateAlternativeHost);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }


        /// <summary>
        /// 
        /// Change update file name in settings file
        /// </summary>
        /// <param name="newUpdateFile">update file</param>
        /// <returns>true on success and file on failure</returns>
        public static bool SetUpdateFile(string newUpdateFile)
        {
            updateFile = newUpdateFile;
            try
            {
                return WriteIni(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFile);
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }

        }

        /// <summary>
        /// 
        /// Get update host from settings file
        /// </summary>
        /// <returns>update host</returns>
        public static string GetUpdateHost()
        {
            return updateHost;
        }

        /// <summary>
        /// 
        /// Get alternative update host from settings file
        /// </summary>
        /// <returns>alternative update host</returns>
        public static string GetUpdateAlternativeHost()
        {
            return updateAlternativeHost;
        }

        /// <summary>
        /// 
        /// Get update file
        /// </summary>
        /// <returns>update file name</returns>
        public static string GetUpdateFile()
        {
            return updateFile;
        }


        /// <summary>
        /// 
        /// Get if upnp nat mapping is enabled activated like a role
        /// </summary>
        /// <returns>true enable? falase no enabled</returns>
        public static bool GetIsUpnpNatMappingEnabled()
        {            
            return isUpnpNatMappingEnabled;
        }

        /// <summary>
        /// 
        /// Enable or disable the upnp nat mapping like a role for tcp and udp
        /// </summary>        
        public static void SetIsUpnpNatMappingEnabled(bool isEnabled)
        {
            isUpnpNatMappingEnabled = isEnabled;
            WriteIni(IniFileDownloadSectionDefaultName, isUpnpNatMappingEnabledDefaultKeyName, isUpnpNatMappingEnabled);
        }

        /// <summary>
        /// 
        /// Get maximal upload limit value
        /// </summary>
        /// <returns> return maximal permited upload llimit value</returns>
        public static int GetMaxOverallUploadLimit()
        {            
            return maxOverallUploadLimit;
        }

        /// <summary>
        /// 
        /// Get maximal download limit value
        /// </summary>
        /// <returns> return maximal permited download limit value</returns>
        public static int GetMaxOverallDownloadLimit()
        {            
            return maxOverallDownloadLimit;
        }



        /// <summary>
        /// 
        /// Change value of max updater self updater launch count in settings file
        /// Maximum value is 10
        /// </summary>
        /// <param name="maxRetryes">max updater self updater retryes count</param>
        /// <returns>true on succes falase on failure</returns>
        public static bool SetMaxSelfUpdateRetryes(int maxRetryes)
        {
            if (maxRetryes>maxSelfUpdateRetryesDefaultValue)
            {
                maxRetryes = maxSelfUpdateRetryesDefaultValue;
            }
            if (maxRetryes < 0 || maxRetryes > maxSelfUpdateRetryesDefaultValue)
            {
                maxRetryes = maxSelfUpdateRetryesDefaultValue;
            }
            maxSelfUpdateRetryes = maxRetryes;
            try
            {
                WriteIni(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryes);
                IniSettingsFile.Flush();
                return true;
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
        }

        /// <summary>
        /// 
        /// Return settings filename
        /// </summary>
        /// <returns>setting filename</returns>
        public static String GetSettingsFileName()
        {
            return Path.GetFileName(settingsFile);
        }
        /// <summary>
        /// 
        /// Return absolute path to settigns file
        /// </summary>
        public static String GetSettigsFilePath( )
        {
            return Path.GetFullPath(settingsFile);
        }

        /// <summary>
        /// 
        /// Return absolute path to game client direcoty
        /// </summary>
        /// <returns>return absolut path to game dir</returns>
        public static String GetGameClientDir()
        {
            return Path.GetFullPath(gameClientDir);
        }

        /// <summary>
        /// 
        /// Return relativate game client dir(from settings file)
        /// </summary>
        /// <returns>return client directory</returns>
        public static String GetRelativeGameClientDir()
        {
            return gameClientDir;
        }        

        /// <summary>
        /// 
        /// Muse be called atthe begin to load configuration from file
        /// Initialization of log framwork with values from setting file
        /// </summary>
        public static void Initialize() {

            if (Exists()){
                if (!ReadAllSettings())
                {
                    WriteDefaultSettings();
                }
                ConfigureLog();
                ChangeLogLevel(loglevel, false);
                
            }
            else
            {
                WriteDefaultSettings();
                ReadAllSettings();
                ConfigureLog();
                ChangeLogLevel(loglevel, false);
            }
            log.Debug("\n\n\n");
            log.Debug("Aplication Start");            
        }

        /// <summary>
        /// 
        /// Check if settings file exists
        /// </summary>
        /// <returns>true if exists,false if not exists</returns>
        public static bool Exists() { 
            log.Debug("Check if file::" +  GetSettigsFilePath() + ":: with settings exists");
            if (File.Exists(GetSettigsFilePath()))
            {
                return true;
            }
            else
            {
                log.Warn("file with settings dos not exists");
                return false;
            }

        }

        /// <summary>
        /// 
        /// Read all setting from setting file
        /// </summary>
        private static bool ReadAllSettings() {
            try
            {                
                gameClientDir = IniSettingsFile.GetValue(IniFilePathsSectionDefaultName, gameClientDirDefaultKeyName, gameClientDirDefaultValue);
                aria2cTorrentPort = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, aria2cTorrentPortDefaultKeyName, aria2cTorrentPortDefaultValue);
                isUpnpNatMappingEnabled = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, isUpnpNatMappingEnabledDefaultKeyName, isUpnpNatMappingEnabledDefaultValue);
                maxOverallUploadLimit = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimitDefaultValue);
                maxOverallDownloadLimit = IniSettingsFile.GetValue(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimitDefaultValue);             
                loglevel = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, loglevelDefaultKeyName, loglevelDefaultValue);
                updateHost = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName,updateHostDefaultKeyName, updateHostDefaultValue);
                updateAlternativeHost = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateHostAlternativeDefaultValue);
                updateFile = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFileDefaultValue);
                isFlashGUIEnabled = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, isFlashGUIEnabledDefaultKeyName, isFlashGUIEnabledDefaultValue);
                forceLocalUpdateEnabled = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, forceLocalUpdateEnabledDefaultKeyName, forceLocalUpdateEnabledDefaultValue);
                maxSelfUpdateRetryes = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryesDefaultValue);
                cleanOldUpdaterfiles = IniSettingsFile.GetValue(IniFileCommonSectionDefaultName, cleanOldUpdaterfilesDefaultKeyName, cleanOldUpdaterfilesDefaultValue);

                return true;
            }
            catch (Exception e)
            {
                log.Error("Error during reading settings file", e); 
                return false;
            }
            
        }


      
        public static int GetAria2cTorrentPort()
        {
            if (aria2cTorrentPort > randomTorrentPortMaxValue || aria2cTorrentPort < 1025)
            {
                aria2cTorrentPort = aria2cTorrentPortDefaultValue;
            }

            //0 means random
            if (aria2cTorrentPortDefaultValue == aria2cTorrentPort)
            {
                Random random = new Random();
                aria2cTorrentPort = random.Next(randomTorrentPortMinValue, randomTorrentPortMaxValue);                
            }
            return aria2cTorrentPort;
        }

        public static void SetAria2cTorrentPort(int port)
        {
            aria2cTorrentPort = port;
            if (port > randomTorrentPortMaxValue || port < 1025)
            {
                aria2cTorrentPort = aria2cTorrentPortDefaultValue;
            }     
            WriteIni(IniFileDownloadSectionDefaultName, aria2cTorrentPortDefaultKeyName, aria2cTorrentPort);           
        }

        /// <summary>
        /// 
        /// Write to seting file default values
        /// </summary>
        public static bool WriteDefaultSettings() {
            try
            {
                WriteIni(IniFileDownloadSectionDefaultName, aria2cTorrentPortDefaultKeyName, aria2cTorrentPortDefaultValue);
                WriteIni(IniFileDownloadSectionDefaultName, isUpnpNatMappingEnabledDefaultKeyName, isUpnpNatMappingEnabledDefaultValue);
                WriteIni(IniFileDownloadSectionDefaultName, maxOverallUploadLimitDefaultKeyName, maxOverallUploadLimitDefaultValue);
                WriteIni(IniFileDownloadSectionDefaultName, maxOverallDownloadLimitDefaultKeyName, maxOverallDownloadLimitDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, loglevelDefaultKeyName, loglevelDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, updateHostDefaultKeyName, updateHostDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, updateHostAlternativeDefaultKeyName, updateHostAlternativeDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, updateFileDefaultKeyName, updateFileDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, isFlashGUIEnabledDefaultKeyName, isFlashGUIEnabledDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, maxSelfUpdateRetryesDefaultKeyName, maxSelfUpdateRetryesDefaultValue);
                WriteIni(IniFileCommonSectionDefaultName, cleanOldUpdaterfilesDefaultKeyName, cleanOldUpdaterfilesDefaultValue);
                IniSettingsFile.Flush();
                ReadAllSettings();
                return true;
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
            
        }

        /// <summary>
        /// 
        /// read value from settings file of type string with default fall back
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="defaultvalue">default value if section or key are not presnet</param>
        /// <returns>right value or default fall back</returns>
        public static string ReadIni(string Section, string key, string defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }

        /// <summary>
        /// 
        /// read value from settings file of type int with default fall back
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="defaultvalue">default value if section or key are not presnet</param>
        /// <returns>right value or default fall back</returns>
        public static int ReadIni(string Section, string key, int defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }

        /// <summary>
        /// 
        /// read value from settings file of type bool with default fall back
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="defaultvalue">default value if section or key are not presnet</param>
        /// <returns>right value or default fall back</returns>
        public static bool ReadIni(string Section, string key, bool defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }

        /// <summary>
        /// 
        /// read value from settings file of type double with default fall back
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="defaultvalue">default value if section or key are not presnet</param>
        /// <returns>right value or default fall back</returns>
        public static double ReadIni(string Section, string key, double defaultvalue)
        {
            return IniSettingsFile.GetValue(Section, key, defaultvalue);
        }

        /// <summary>
        /// 
        /// write string value to settings file
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="value">value to write</param>
        /// <returns>true on succces false on failure</returns>
        public static bool WriteIni(string Section, string key, string value)
        {            
            IniSettingsFile.SetValue(Section, key, value);
            try    
            {
                IniSettingsFile.Flush();
                return true;
            }
            catch (Exception e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);
                return false;
            }
            
        }

        /// <summary>
        /// 
        /// write int value to settings file
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="value">value to write</param>
        /// <returns>true on succces false on failure</returns>
        public static bool WriteIni(string Section, string key, int value)
        {
            IniSettingsFile.SetValue(Section, key, value);            
            try              
            {
                IniSettingsFile.Flush();                
                return true;
            }            
            catch (UnauthorizedAccessException e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);                
                return false;
            }
        }

        /// <summary>
        /// 
        /// write bool value to settings file
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="value">value to write</param>
        /// <returns>true on succces false on failure</returns>
        public static bool WriteIni(string Section, string key, bool value)
        {
            IniSettingsFile.SetValue(Section, key, value);            
            try
            {
                IniSettingsFile.Flush();
                return true;
            }            
            catch (UnauthorizedAccessException e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);                
                return false;
            }
        }

        /// <summary>
        /// 
        /// write double value to settings file
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="key"> key</param>
        /// <param name="value">value to write</param>
        /// <returns>true on succces false on failure</returns>
        public static bool WriteIni(string Section, string key, double value)
        {            
            IniSettingsFile.SetValue(Section, key, value);
            try
            {
                IniSettingsFile.Flush();
                return true;
            }            
            catch (UnauthorizedAccessException e)
            {
                log.Error("File " + GetSettigsFilePath() + " is read only ", e);                
                return false;
            }
        }


    }
}
