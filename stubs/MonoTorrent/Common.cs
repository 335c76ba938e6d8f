// Stand-in for the MonoTorrent library, which no registry here serves: only the members that
// UpdaterTorrentClient calls. The torrent metainfo is parsed here; the download is aria2c's (Client.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
    public enum Priority { Highest }

    /// <summary>
    /// Only four states exist here. MonoTorrent also has states such as Hashing and Paused, which
    /// this stub never reports.
    /// </summary>
    public enum TorrentState { Stopped, Downloading, Seeding, Error }

    /// <summary>
    /// Holds only a Priority that nothing in these stubs reads, whereas MonoTorrent's TorrentFile
    /// also carries a path and length, and its priority decides whether and how early a file is
    /// downloaded.
    /// </summary>
    public class TorrentFile
    {
        public Priority Priority { get; set; }
    }

    public class InfoHash
    {
        private byte[] hash;

        public InfoHash(byte[] hash)
        {
            this.hash = hash;
        }

        public override string ToString()
        {
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }

    public class Torrent
    {
        public byte[] Data { get; private set; }
        public InfoHash InfoHash { get; private set; }
        public TorrentFile[] Files { get; private set; }

        public static Torrent Load(byte[] data)
        {
            int position = 0, infoStart = 0, infoEnd = 0;
            Dictionary<string, object> metainfo = Parse(data, ref position, ref infoStart, ref infoEnd) as Dictionary<string, object>;
            if (metainfo == null || position != data.Length || !(metainfo.ContainsKey("info") && metainfo["info"] is Dictionary<string, object>))
            {
                throw new FormatException("The data is not a torrent");
            }
            Dictionary<string, object> info = (Dictionary<string, object>)metainfo["info"];
            int fileCount = info.ContainsKey("files") ? ((List<object>)info["files"]).Count : 1;
            using (SHA1 sha1 = SHA1.Create())
            {
                return new Torrent
                {
                    Data = data,
                    InfoHash = new InfoHash(sha1.ComputeHash(data, infoStart, infoEnd - infoStart)),
                    Files = Enumerable.Range(0, fileCount).Select(i => new TorrentFile()).ToArray()
                };
            }
        }

        // Reads one bencoded value at position; infoStart and infoEnd mark the value of the key "info".
        private static object Parse(byte[] data, ref int position, ref int infoStart, ref int infoEnd)
        {
            if (position >= data.Length)
            {
                throw new FormatException("Unexpected end of bencoded data");
            }
            switch ((char)data[position])
            {
                case 'i':
                    return long.Parse(ReadUntil(data, ref position, 1, 'e'));
                case 'l':
                    List<object> list = new List<object>();
                    position++;
                    while (position < data.Length && data[position] != 'e')
                    {
                        list.Add(Parse(data, ref position, ref infoStart, ref infoEnd));
                    }
                    position++;
                    return list;
                case 'd':
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    position++;
                    while (position < data.Length && data[position] != 'e')
                    {
                        string key = Encoding.UTF8.GetString((byte[])Parse(data, ref position, ref infoStart, ref infoEnd));
                        int start = position;
                        dictionary[key] = Parse(data, ref position, ref infoStart, ref infoEnd);
                        if (key == "info")
                        {
                            infoStart = start;
                            infoEnd = position;
                        }
                    }
                    position++;
                    return dictionary;
                default:
                    int length = int.Parse(ReadUntil(data, ref position, 0, ':'));
                    if (length < 0 || position + length > data.Length)
                    {
                        throw new FormatException("Bencoded string runs past the end");
                    }
                    byte[] text = new byte[length];
                    Array.Copy(data, position, text, 0, length);
                    position += length;
                    return text;
            }
        }

        private static string ReadUntil(byte[] data, ref int position, int skip, char end)
        {
            int start = position + skip;
            int stop = Array.IndexOf(data, (byte)end, start);
            if (stop < 0)
            {
                throw new FormatException("Unterminated bencoded value");
            }
            position = stop + 1;
            return Encoding.ASCII.GetString(data, start, stop - start);
        }
    }
}
