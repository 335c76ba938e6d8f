/*
 * Test base class that gives each test object its own folder tree under the temp path and makes
 * Root/updater the current directory, so relative names like settings.ini resolve there. Served
 * maps a URL path to a response body. The listener thread reads that map on each request, so
 * entries added after Serve are still answered. Port, and so Host, is set by Serve or by a test
 * that assigns it. Dispose stops the listener and deletes the whole tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Updater;

// A fresh updater folder as the working directory, with settings.ini read anew as at a program start,
// and a small HTTP server on 127.0.0.1 that answers the paths it is given.
public class UpdaterFolder : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a distinct root.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "gallavo-test-" + Guid.NewGuid().ToString("N"));
    public readonly string Dir;
    public readonly Dictionary<string, byte[]> Served = new Dictionary<string, byte[]>();
    public int Port;
    private HttpListener listener;

    public UpdaterFolder()
    {
        Dir = Path.Combine(Root, "updater");
        Directory.CreateDirectory(Dir);
        Environment.CurrentDirectory = Dir;
        ReloadSettingsFile();
    }

    public static void ReloadSettingsFile()
    {
        // Swaps the private static INIFile in UpdaterSettings for a new one read from
        // settingsFile, so a file rewritten by a test is seen as at a program start.
        typeof(UpdaterSettings).GetField("IniSettingsFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new INIFile(UpdaterSettings.settingsFile, true));
    }

    public string Host
    {
        get { return "127.0.0.1:" + Port; }
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose an unused port. The listener is stopped again so the caller
        // can bind that port itself.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    public static string Sha1(byte[] data)
    {
        using (SHA1 sha1 = SHA1.Create())
        {
            // BitConverter gives "A9-4A-..." form, so hyphens are removed and the result is
            // lowercased to 40 hex characters. Publish uppercases it again for URL paths.
            return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "").ToLower();
        }
    }

    public string Write(string relativePath, string content)
    {
        string path = Path.Combine(Dir, relativePath);
        // Creating parent folders lets callers write paths like ../GALLAVO/GALLAVO.exe, which land
        // under Root beside the updater folder.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
        return Sha1(Encoding.UTF8.GetBytes(content));
    }

    public string Read(string relativePath)
    {
        return File.ReadAllText(Path.Combine(Dir, relativePath));
    }

    // Publishes a self file at FILE/0xSHA1, as the update server does, and returns its update.sha1 line.
    public string Publish(string file, string content)
    {
        byte[] data = Encoding.UTF8.GetBytes(content);
        string sha1 = Sha1(data);
        // Strips "../", so "../outside.txt" with hash h is served at "/outside.txt/0xH".
        Served["/" + file.Replace("../", "") + "/0x" + sha1.ToUpper()] = data;
        return sha1 + " *" + file;
    }

    public void Serve()
    {
        Port = FreePort();
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        new Thread(delegate ()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body;
                    // Unknown paths get a 404 with an empty body.
                    context.Response.StatusCode = Served.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    context.Response.OutputStream.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        if (listener != null)
        {
            listener.Close();
        }
        // Moves the current directory out of Root before it is deleted. Failures to delete are
        // ignored.
        Environment.CurrentDirectory = Path.GetTempPath();
        try
        {
            Directory.Delete(Root, true);
        }
        catch (Exception)
        {
        }
    }
}
