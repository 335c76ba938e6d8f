/*
 * Keeps an INI file in memory as named sections of key to value pairs, read when built or on first
 * use and written back only by Flush. Load reads trimmed lines: a bracketed line selects a
 * section, a line with '=' after at least one character sets a key there, and any other line is
 * dropped. Every get and set goes through GetSection, which creates a missing section, so even a
 * lookup adds an empty section that Flush then writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Updater
{
    public class INIFile
    {
        private string fileName;
        /// <summary>
        /// Null until Load runs, and Sections loads it on first use. Names and keys compare
        /// case-sensitively, so [Net] and [net] are separate sections.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> sections;

        public INIFile(string fileName, bool lazy)
        {
            this.fileName = fileName;
            if (!lazy)
            {
                Load();
            }
        }

        private void Load()
        {
            // Reset before the existence check, so a missing file still leaves an empty, non-null
            // store and Sections does not try to load again.
            sections = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(fileName))
            {
                return;
            }
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                int separator = line.IndexOf('=');
                // The header test comes first, so "[a=b]" is a section named a=b rather than a
                // key.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = GetSection(line.Substring(1, line.Length - 2).Trim());
                }
                else if (section != null && separator > 0)
                {
                    // Splits at the first '=', so "  port = 6881=x " gives key "port" and value
                    // "6881=x". A later line with the same key overwrites the earlier one, and a
                    // line that starts with '=' or comes before any section is skipped.
                    section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        private Dictionary<string, Dictionary<string, string>> Sections
        {
            get
            {
                if (sections == null)
                {
                    Load();
                }
                return sections;
            }
        }

        private Dictionary<string, string> GetSection(string section)
        {
            if (!Sections.ContainsKey(section))
            {
                Sections[section] = new Dictionary<string, string>();
            }
            return Sections[section];
        }

        private string GetRawValue(string section, string key)
        {
            string value;
            if (GetSection(section).TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            return GetRawValue(section, key) ?? defaultValue;
        }

        public int GetValue(string section, string key, int defaultValue)
        {
            string value = GetRawValue(section, key);
            // A key written as "key=" holds an empty string, not null, so this overload and the
            // other parsing ones throw FormatException instead of returning the default.
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetValue(string section, string key, bool defaultValue)
        {
            string value = GetRawValue(section, key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public double GetValue(string section, string key, double defaultValue)
        {
            string value = GetRawValue(section, key);
            return value == null ? defaultValue : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public void SetValue(string section, string key, string value)
        {
            GetSection(section)[key] = value;
        }

        public void SetValue(string section, string key, int value)
        {
            SetValue(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(string section, string key, bool value)
        {
            SetValue(section, key, value.ToString());
        }

        public void SetValue(string section, string key, double value)
        {
            SetValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Rewrites the whole file from memory, so comments and skipped lines from the original
        /// file are lost.
        /// </summary>
        public void Flush()
        {
            StringBuilder content = new StringBuilder();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in Sections)
            {
                content.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> entry in section.Value)
                {
                    content.AppendLine(entry.Key + "=" + entry.Value);
                }
                content.AppendLine();
            }
            try
            {
                File.WriteAllText(fileName, content.ToString());
            }
            catch (IOException e)
            {
                // Only IOException is wrapped, with the full path in the message. An
                // UnauthorizedAccessException from the write itself passes through unwrapped.
                throw new UnauthorizedAccessException("Can't write " + Path.GetFullPath(fileName), e);
            }
        }
    }
}
