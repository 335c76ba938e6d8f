/*
 * Tests for the self-updater, covering settings defaults and reset, falling back to the default
 * update host, parsing the update file into its sections, replacing changed self files, and SHA1
 * file checks. Each test inherits UpdaterFolder, so it runs in a fresh temporary updater folder
 * with settings.ini loaded anew. UpdaterSettings, ConnectivityCheck and UpdateInformaion keep
 * their values in statics shared by all tests. For that reason the assembly turns off parallel
 * test runs, and tests that change a static default or counter set it back before they end.
 */
using System.IO;
using SelfUpdater;
using Updater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SelfUpdaterTests : UpdaterFolder
{
    private string UpdateFile(params string[] selfLines)
    {
        return "#SelfUpdate\n" + string.Join("\n", selfLines) + "\n/*Section*/\n/*Section*/\n#HASHFILES=0\n";
    }

    [Fact]
    public void FirstStartWritesDefaultsAndACorruptValueIsReset()
    {
        UpdaterSettings.Initialize();
        Assert.Contains("MaxSelfUpdateRetryes=10", Read("settings.ini"));

        // Puts a non-numeric retry count and a different updateFile into the file, then reloads so
        // Initialize sees them as at a new start. The test expects both to go back to their
        // defaults.
        File.WriteAllText("settings.ini", Read("settings.ini").Replace("MaxSelfUpdateRetryes=10", "MaxSelfUpdateRetryes=ten").Replace("updateFile=update.sha1", "updateFile=other.sha1"));
        ReloadSettingsFile();
        UpdaterSettings.Initialize();

        Assert.Equal(10, UpdaterSettings.GetMaxSelfUpdateRetryes());
        Assert.Equal("update.sha1", UpdaterSettings.GetUpdateFile());
        Assert.Contains("MaxSelfUpdateRetryes=10", Read("settings.ini"));
    }

    [Fact]
    public void FailedChecksFallBackToTheDefaultHostAndStoreIt()
    {
        string defaultHost = UpdaterSettings.updateHostDefaultValue;
        // An empty body is enough, because the served path only has to answer with 200.
        Served["/update.sha1"] = new byte[0];
        Serve();
        // Both the stored host and, below, the default host point at loopback port 1, where the
        // check is expected to fail.
        File.WriteAllText("settings.ini", "[Common]\nupdateHost=127.0.0.1:1\n");
        try
        {
            UpdaterSettings.updateHostDefaultValue = "127.0.0.1:1";
            Program.Initialize();
            Assert.False(ConnectivityCheck.isConnectivityOK);

            // Once the default points at the test server, the check should pass and the default
            // should be written into settings.ini in place of the failing host.
            UpdaterSettings.updateHostDefaultValue = Host;
            Program.Initialize();
            Assert.True(ConnectivityCheck.isConnectivityOK);
            Assert.Contains("updateHost=" + Host, Read("settings.ini"));
        }
        finally
        {
            // The default is a static shared by later tests, so it is set back even when an
            // assertion fails.
            UpdaterSettings.updateHostDefaultValue = defaultHost;
        }
    }

    [Fact]
    public void UpdateProcessReplacesAChangedSelfFile()
    {
        Write("Data.dll", "old");
        Served["/update.sha1"] = System.Text.Encoding.UTF8.GetBytes(UpdateFile(Publish("Data.dll", "new")));
        Serve();
        UpdaterSettings.Initialize();
        UpdaterSettings.SetUpdateHost(Host);
        // Sets the flag the connectivity check would set, so the update process goes straight to
        // fetching the update file.
        ConnectivityCheck.isConnectivityOK = true;

        Program.StartUpdateProcess();

        Assert.Equal("new", Read("Data.dll"));
        Assert.Equal(0, UpdaterSettings.GetSelfUpdateRetryes());
    }

    [Fact]
    public void SelfUpdateSkipsItsOwnExeAndRefusesPathsOutsideTheUpdaterFolder()
    {
        Write("GarriVia.exe", "running");
        Write("Data.dll", "old");
        Serve();
        UpdaterSettings.Initialize();
        UpdaterSettings.SetUpdateHost(Host);
        // Publish serves "../outside.txt" at /outside.txt/0x..., so the file is available from the
        // server. Leaving it unwritten is therefore up to the updater, not a missing download.
        UpdateInformaion.AlayzeUpdateFileContent(UpdateFile(Publish("GarriVia.exe", "newer"), Publish("../outside.txt", "outside"), Publish("Data.dll", "new")));

        // Expected to be false because not every listed self file was applied. The running exe and
        // the outside path are skipped, while Data.dll is still replaced.
        Assert.False(Program.SelfUpdate());

        Assert.Equal("running", Read("GarriVia.exe"));
        Assert.False(File.Exists(Path.Combine(Root, "outside.txt")));
        Assert.Equal("new", Read("Data.dll"));
        Assert.Equal(1, UpdaterSettings.GetSelfUpdateRetryes());
        // Resets the static retry counter that this failed run raised to 1.
        UpdaterSettings.selfUpdateRetryes = 0;
    }

    [Fact]
    public void UpdateFileIsSplitIntoSelfFilesTorrentAndGameFiles()
    {
        // Forty characters, the length of a SHA1 in hex.
        string hash = new string('a', 40);
        // Uses CRLF line endings and a "../" game path to show both are kept as given.
        Assert.True(UpdateInformaion.AlayzeUpdateFileContent("#SelfUpdate\r\n" + hash + " *GarriVia.exe\r\n/*Section*/\r\nhttp://host/GALLAVO.torrent\r\n/*Section*/\r\n#HASHFILES=1\r\n" + hash + " *../GALLAVO/GALLAVO.exe\r\n"));
        Assert.Equal(new[] { hash }, UpdateInformaion.selfUpdateInformationHash);
        Assert.Equal(new[] { "GarriVia.exe" }, UpdateInformaion.selfUpdateInformationFile);
        Assert.Equal("http://host/GALLAVO.torrent", UpdateInformaion.torrentUrl);
        Assert.Equal(new[] { "../GALLAVO/GALLAVO.exe" }, UpdateInformaion.gameUpdateInformationFile);

        Assert.False(UpdateInformaion.AlayzeUpdateFileContent("http Read error:The remote server returned an error: (404) Not Found."));
        // Only one section marker is present, so the content is rejected.
        Assert.False(UpdateInformaion.AlayzeUpdateFileContent("#SelfUpdate\n" + hash + " *a\n/*Section*/\n"));

        // Lines whose hash and name are split by two spaces, and a line whose hash is "readme",
        // are expected to be dropped. Only a.dll remains, and the game list is empty although
        // #HASHFILES says 2.
        Assert.True(UpdateInformaion.AlayzeUpdateFileContent("#SelfUpdate\n" + hash + "  GarriVia.exe\n" + hash + " *a.dll\n/*Section*/\n/*Section*/\n#HASHFILES=2\n" + hash + "  ../GALLAVO/GALLAVO.exe\nreadme *../GALLAVO/readme.txt\n"));
        Assert.Equal(new[] { "a.dll" }, UpdateInformaion.selfUpdateInformationFile);
        Assert.Empty(UpdateInformaion.gameUpdateInformationFile);
    }

    [Fact]
    public void HashChecksCompareTheSha1OfEachFile()
    {
        // Write returns the SHA1 of the text it wrote, so these are the real hashes of a.dll and
        // b.dll.
        string hash = Write("a.dll", "a");
        string other = Write("b.dll", "b");

        Assert.True(HashCehcks.CheckFile(hash, "a.dll"));
        Assert.False(HashCehcks.CheckFile(other, "a.dll"));
        // A missing file gives false rather than an exception.
        Assert.False(HashCehcks.CheckFile(hash, "missing.dll"));
        Assert.True(HashCehcks.CheckAll(new[] { hash, other }, new[] { "a.dll", "b.dll" }));
        Assert.False(HashCehcks.CheckAll(new[] { hash, other }, new[] { "a.dll", "missing.dll" }));
    }
}
