/*
 * Launcher tests that run MainClass, its windows and its torrent client against a fresh
 * UpdaterFolder. They cover settings reset and log level, moving an old layout into the game
 * folder, the Flash GUI fallback, host fallback, the window with no connectivity, self and game
 * updates, progress, local update files, the settings dialog, and torrent download. The
 * constructor repeats the launcher's startup steps. Tests that show windows or start threads poll
 * through WaitFor, and they set shared statics back in finally blocks, because the same statics
 * serve every test and parallel runs are off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net.Core;
using log4net.Repository.Hierarchy;
using MonoTorrent.Client;
using Updater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests : UpdaterFolder
{
    private NoFlashGUI gui;

    // What MainClass.Main does before it shows the window, with no Flash GUI installed.
    public LauncherTests()
    {
        UpdaterSettings.Initialize();
        MainClass.isFlashActivexInstalled();
        gui = new NoFlashGUI();
        // gameHashCheck is static, so it is cleared for each test. That way an assertion on it
        // reflects only the current test.
        UpdateInformaion.gameHashCheck = false;
    }

    private static bool WaitFor(Func<bool> condition)
    {
        // Polls up to 600 times with 100 ms sleeps, about 60 seconds. It pumps Windows Forms
        // messages each time so windows and their handlers on this thread keep running. The result
        // is the condition checked once more at the end.
        for (int i = 0; i < 600 && !condition(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(100);
        }
        return condition();
    }

    private string GameFiles()
    {
        // Writes two game files under Root/GALLAVO and returns a #HASHFILES=2 section with their
        // real hashes, so a game check over it passes.
        return "#HASHFILES=2\n" + Write("../GALLAVO/GALLAVO.exe", "game") + " *../GALLAVO/GALLAVO.exe\n"
            + Write("../GALLAVO/GALLAVO_Data/level0.txt", "level") + " *../GALLAVO/GALLAVO_Data/level0.txt\n";
    }

    [Fact]
    public void CorruptSettingIsResetAndLogLevelIsStored()
    {
        File.WriteAllText("settings.ini", Read("settings.ini").Replace("TorrentPort=0", "TorrentPort=abc").Replace("updateFile=update.sha1", "updateFile=other.sha1"));
        ReloadSettingsFile();
        UpdaterSettings.Initialize();
        Assert.Contains("TorrentPort=0", Read("settings.ini"));
        Assert.Equal("update.sha1", UpdaterSettings.GetUpdateFile());

        // The test expects this call to set the log4net level and also store loglevel in
        // settings.ini.
        UpdaterSettings.ChangeLogLevel("Debug", true);
        Assert.Equal(Level.Debug, ((Logger)UpdaterSettings.log.Logger).Level);
        Assert.Contains("loglevel=Debug", Read("settings.ini"));
        // Sets the static logger back to Error so later tests do not log at Debug.
        UpdaterSettings.ChangeLogLevel("Error", true);
    }

    [Fact]
    public void CleanOldUpdareMovesTheOldLayoutIntoTheGameFolder()
    {
        // Old layout: game files directly in Root next to the updater folder, plus an old helper
        // exe inside it.
        Write("../GALLAVO_Data/level0.txt", "level");
        Write("../GALLAVO.exe", "game");
        Write("aria2cgar.exe", "old helper");

        MainClass.CleanOldUpdare();

        Assert.Equal("level", Read("../GALLAVO/GALLAVO_Data/level0.txt"));
        Assert.Equal("game", Read("../GALLAVO/GALLAVO.exe"));
        Assert.False(File.Exists("aria2cgar.exe"));
        Assert.False(File.Exists(Path.Combine(Root, "GALLAVO.exe")));
    }

    [Fact]
    public void FlashGUIFileWithoutTheFlashControlFallsBackToThePlainWindow()
    {
        // A GUI file is present but the Flash control is not, so the check must report false.
        Write("GALLAVOLauncher.swf", "swf");

        Assert.False(MainClass.isFlashActivexInstalled());
    }

    [Fact]
    public void ConnectivityFallsBackToTheAlternativeDefaultHost()
    {
        string alternativeDefault = UpdaterSettings.updateHostAlternativeDefaultValue;
        // Names under the reserved .invalid domain never resolve, so both configured hosts fail.
        UpdaterSettings.SetUpdateHost("update.invalid");
        UpdaterSettings.SetUpdateAlternativeHost("alternativeupdate.invalid");
        // Listens on loopback port 80 because the alternative default is given without a port. The
        // listener never answers, yet the test expects the check to pass and that host to become
        // the stored update host.
        TcpListener updateServer = new TcpListener(IPAddress.Loopback, 80);
        updateServer.Start();
        try
        {
            UpdaterSettings.updateHostAlternativeDefaultValue = "127.0.0.1";
            MainClass.Initialize();

            Assert.True(ConnectivityCheck.isConnectivityOK);
            Assert.Equal("127.0.0.1", UpdaterSettings.GetUpdateHost());
        }
        finally
        {
            updateServer.Stop();
            UpdaterSettings.updateHostAlternativeDefaultValue = alternativeDefault;
        }
    }

    [Fact]
    public void WindowWithEveryHostUnreachableTurnsLocalUpdateOn()
    {
        UpdaterSettings.SetUpdateHost("update.invalid");
        UpdaterSettings.SetUpdateAlternativeHost("alternativeupdate.invalid");

        gui.Show();

        // Showing the window starts its checks. The test waits until the local update button is
        // enabled, which is expected once no host answers.
        Assert.True(WaitFor(() => gui.localUpdateButton.Enabled));
        Assert.True(UpdaterSettings.GetIsForceLocalUpdateEnabled());
        Assert.False(ConnectivityCheck.isConnectivityOK);
        Assert.Equal("Problem with Connectivity", gui.statusLabel.Text);
        gui.Close();
        // Turns off the force-local-update flag the window set.
        UpdaterSettings.SetIsForceLocalUpdateEnabled(false);
    }

    [Fact]
    public void UpdateTakesAChangedSelfUpdaterAndChecksTheGame()
    {
        Write("GarriVia.exe", "old");
        Served["/update.sha1"] = Encoding.UTF8.GetBytes("#SelfUpdate\n" + Publish("GarriVia.exe", "new") + "\n/*Section*/\n/*Section*/\n" + GameFiles());
        Serve();
        UpdaterSettings.SetUpdateHost(Host);
        ConnectivityCheck.isConnectivityOK = true;

        MainClass.StartUpdateProcess();

        Assert.Equal("new", Read("GarriVia.exe"));
        // The update process should go on from the self update to check the game files, which
        // match.
        Assert.True(UpdateInformaion.gameHashCheck);
    }

    [Fact]
    public void GameCheckShowsProgressForOneFileAndForMoreThanAHundred()
    {
        // Starts from zero self files before the game checks below.
        MainClass.selfFilesCount = 0;
        UpdateInformaion.AlayzeUpdateFileContent("#SelfUpdate\n/*Section*/\n/*Section*/\n#HASHFILES=1\n" + Write("../GALLAVO/GALLAVO.exe", "game") + " *../GALLAVO/GALLAVO.exe\n");
        MainClass.GameUpdate();
        Assert.True(UpdateInformaion.gameHashCheck);

        StringBuilder files = new StringBuilder("#HASHFILES=150\n");
        for (int i = 0; i < 150; i++)
        {
            files.Append(Write("../GALLAVO/GALLAVO_Data/level" + i + ".txt", "level") + " *../GALLAVO/GALLAVO_Data/level" + i + ".txt\n");
        }
        UpdateInformaion.AlayzeUpdateFileContent("#SelfUpdate\n/*Section*/\n/*Section*/\n" + files);
        MainClass.GameUpdate();
        // With 150 files, the last reported progress is expected to be exactly 100.
        Assert.Equal(100, MainClass.curentProgress);
    }

    [Fact]
    public void LocalUpdateTakesAValidFileAndRefusesAnInvalidOne()
    {
        // Each outcome is read from the status label text that StartLocalUpdate sets.
        MainClass.StartLocalUpdate(Path.Combine(Dir, "missing.sha1"));
        Assert.Contains("cant read from file", MainClass.curentLabael);

        Write("broken.sha1", "not an update file");
        MainClass.StartLocalUpdate(Path.Combine(Dir, "broken.sha1"));
        Assert.Contains("invalid update file", MainClass.curentLabael);

        Write("local.sha1", "#SelfUpdate\n/*Section*/\n/*Section*/\n" + GameFiles());
        MainClass.StartLocalUpdate(Path.Combine(Dir, "local.sha1"));
        // The game check after a valid local file is awaited, not asserted at once.
        Assert.True(WaitFor(() => UpdateInformaion.gameHashCheck));
    }

    [Fact]
    public void SettingsDialogSavesItsFieldsAndCancelWritesNothing()
    {
        FormConfig config = new FormConfig();
        config.Show();
        config.updateHostField.Text = "changed.example";
        // 70000 is above the highest TCP port, and 50 retries are also out of the accepted range.
        // The test expects 0 and 10 to be stored instead.
        config.torrentPortField.Value = 70000;
        config.maxDownloadField.Value = 64;
        config.maxSelfUpdateRetryesField.Value = 50;
        config.saveButton.PerformClick();

        string saved = Read("settings.ini");
        Assert.Contains("updateHost=changed.example", saved);
        Assert.Contains("TorrentPort=0", saved);
        Assert.Contains("maxOverallDownloadLimit=64", saved);
        Assert.Contains("MaxSelfUpdateRetryes=10", saved);

        config = new FormConfig();
        config.Show();
        Assert.Equal("changed.example", config.updateHostField.Text);
        config.updateHostField.Text = "cancelled.example";
        // Cancel must leave the file byte for byte as the save wrote it.
        config.cancelButton.PerformClick();
        Assert.Equal(saved, Read("settings.ini"));
    }

    [Fact]
    public void AnInvalidTorrentLeavesTheTorrentClientStopped()
    {
        // An HTML body in place of a bencoded torrent.
        Served["/GALLAVO.torrent"] = Encoding.UTF8.GetBytes("<html>not a torrent</html>");
        Serve();
        UpdateInformaion.torrentUrl = "http://" + Host + "/GALLAVO.torrent";

        MainClass.StartTorrent();

        Assert.False(UpdaterTorrentClient.torrentClientState);
    }

    [Fact]
    public void ANewGameHashRestartsTheTorrentDownload()
    {
        string update = "#SelfUpdate\n/*Section*/\nhttp://{0}/GALLAVO.torrent\n/*Section*/\n#HASHFILES=1\n{1} *../GALLAVO/GALLAVO.exe\n";
        // A minimal bencoded torrent: a tracker on loopback port 1, and one 4-byte file named
        // GALLAVO with a 16384-byte piece length. pieces holds one 20-byte hash for its single
        // piece.
        Served["/GALLAVO.torrent"] = Encoding.ASCII.GetBytes("d8:announce27:http://127.0.0.1:1/announce4:infod6:lengthi4e4:name7:GALLAVO12:piece lengthi16384e6:pieces20:" + new string('a', 20) + "ee");
        Serve();
        string current = string.Format(update, Host, new string('a', 40));
        Served["/update.sha1"] = Encoding.UTF8.GetBytes(current);
        UpdaterSettings.SetUpdateHost(Host);
        UpdateInformaion.AlayzeUpdateFileContent(current);
        // Zero makes the client fetch update.sha1 again without waiting between checks.
        UpdaterSettings.recheckInterval = 0;
        MainClass.curentLabael = "";
        Thread download = new Thread(MainClass.StartTorrent);
        download.Start();
        try
        {
            Assert.True(WaitFor(() => MainClass.curentLabael.StartsWith("Progress")));
            List<TorrentManager> first = UpdaterTorrentClient.torrents;
            // Changes the game hash on the server. The test expects a new torrents list object and
            // the download to report progress again.
            Served["/update.sha1"] = Encoding.UTF8.GetBytes(string.Format(update, Host, new string('b', 40)));
            Assert.True(WaitFor(() => UpdaterTorrentClient.torrents != first && MainClass.curentLabael.StartsWith("Progress")));
        }
        finally
        {
            UpdaterSettings.recheckInterval = 20;
            // Stops every manager so StartTorrent returns, waits up to a minute for its thread,
            // then disposes the static engine.
            UpdaterTorrentClient.torrents.ForEach(manager => manager.Stop());
            download.Join(TimeSpan.FromMinutes(1));
            UpdaterTorrentClient.engine.Dispose();
        }
    }

    [Fact]
    public void GameIsDownloadedByTorrentFromTheUpdateServer()
    {
        string selfDir = Path.Combine(Root, "published");
        string gameDir = Path.Combine(selfDir, "game");
        Directory.CreateDirectory(Path.Combine(gameDir, "GALLAVO_Data"));
        File.WriteAllText(Path.Combine(gameDir, "GALLAVO.exe"), "game");
        // 3,000,000 zero bytes, so the game spans many torrent pieces.
        File.WriteAllBytes(Path.Combine(gameDir, "GALLAVO_Data", "level0.dat"), new byte[3000000]);
        File.WriteAllText(Path.Combine(selfDir, "GALLAVOUpdater.exe"), "launcher");
        string serveSh = typeof(LauncherTests).Assembly.Location;
        // Starts from the test assembly's file path and walks up the folders until one holds
        // stubs/update-server/serve.sh.
        while (!File.Exists(Path.Combine(serveSh, "stubs/update-server/serve.sh")))
        {
            serveSh = Path.GetDirectoryName(serveSh);
        }
        // Assigning Port directly makes Host point at the script's HTTP server. The tracker and
        // seeder get ports of their own.
        Port = FreePort();
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(serveSh, "stubs/update-server/serve.sh")) { UseShellExecute = false };
        start.EnvironmentVariables["SELF_DIR"] = selfDir;
        start.EnvironmentVariables["GAME_DIR"] = gameDir;
        start.EnvironmentVariables["PORT"] = Port.ToString();
        start.EnvironmentVariables["TRACKER_PORT"] = FreePort().ToString();
        start.EnvironmentVariables["SEED_PORT"] = FreePort().ToString();
        Process server = Process.Start(start);
        try
        {
            // Waits until the script serves an update file before the launcher is pointed at it.
            Assert.True(WaitFor(() => Http.HttpRead("http", Host, "update.sha1", "", false).StartsWith("#SelfUpdate")));
            UpdaterSettings.SetUpdateHost(Host);
            ConnectivityCheck.isConnectivityOK = true;
            // Skips the self update so only the game download runs.
            MainClass.skipSelfUpdate = true;

            Thread update = new Thread(MainClass.StartUpdateProcess);
            update.Start();
            Assert.True(update.Join(TimeSpan.FromMinutes(3)));

            Assert.Equal(2, UpdateInformaion.gameUpdateInformationFile.Length);
            // Every downloaded game file must match the hash listed in the served update file.
            Assert.True(HashCehcks.CheckAll(UpdateInformaion.gameUpdateInformationHash, UpdateInformaion.gameUpdateInformationFile));
            UpdaterTorrentClient.shutdown();
        }
        finally
        {
            MainClass.skipSelfUpdate = false;
            // Sends the default kill signal to the server script and waits up to 10 seconds for it
            // to exit.
            Process.Start("kill", server.Id.ToString()).WaitForExit();
            server.WaitForExit(10000);
        }
    }
}
