/*
 * Parses an update manifest into shared static state: hash and file pairs for the updater itself,
 * hash and file pairs for the game, and a torrent URL. AlayzeUpdateFileContent must run before the
 * arrays are read. On each accepted manifest it first empties the four arrays and then fills them.
 * The hash and file arrays of each group grow together, so index i of one pairs with index i of
 * the other, the layout HashCehcks.CheckAll reads.
 */
using System;
using System.Text.RegularExpressions;


namespace Updater
{
    public class UpdateInformaion
    {
        public  static string[] selfUpdateInformationHash = new string[] {};
        public static string[] selfUpdateInformationFile = new string[] {};
      
        public static string[] gameUpdateInformationHash = new string[] {};
        public static string[] gameUpdateInformationFile = new string[] {};

        // torrent info 
        public static string torrentUrl;
        
       

        // validation 
        public static bool selfHashCheck = false;
        public static bool gameHashCheck = false;
     
        
        public static  bool AlayzeUpdateFileContent(string updateFileContent)
        {
            string[] sections = Regex.Split(updateFileContent, "/\\*Section\\*/");

            if (sections.Length.Equals(3))
            {
                Array.Resize(ref selfUpdateInformationHash, 0);
                Array.Resize(ref selfUpdateInformationFile, 0);

                Array.Resize(ref gameUpdateInformationHash, 0);
                Array.Resize(ref gameUpdateInformationFile, 0);
                // Sections are recognised by the markers they contain, not by their position, so
                // their order does not matter and one section can feed more than one group.
                foreach (string section in sections)
                {

                    if (Regex.Match(section, "#SelfUpdate").Success)
                    {
                        String[] sectionLines = section.Split(("\n").ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (string line in sectionLines)
                        {
                            if (!Regex.Match(line, "#SelfUpdate").Success)
                            {
                                // Each data line is split at a "*" together with any whitespace
                                // before it. For example, "hash *bin/app.exe" gives "hash" and
                                // "bin/app.exe". Lines with no "*" or with more than one are
                                // skipped.
                                String[] hashInfo = Regex.Split(line, "\\s*\\*");

                                // The hash test is an unanchored search for 40 lowercase hex
                                // characters, so the first piece may also hold other text.
                                if (hashInfo.Length.Equals(2) && Regex.Match(hashInfo[0], "[a-f0-9]{40}").Success)
                                {
                                    Array.Resize(ref selfUpdateInformationHash, selfUpdateInformationHash.Length + 1);
                                    // Lines were split only on "\n", so this removes the "\r" left
                                    // by Windows line endings.
                                    selfUpdateInformationHash[selfUpdateInformationHash.Length - 1] = Regex.Replace(hashInfo[0], @"\r\n?|\n", "");

                                    Array.Resize(ref selfUpdateInformationFile, selfUpdateInformationFile.Length + 1);
                                    selfUpdateInformationFile[selfUpdateInformationFile.Length - 1] = Regex.Replace(hashInfo[1], @"\r\n?|\n", "");
                                }

                            }
                        }
                    }

                    // The greedy match runs from "http:" to the last "torrent" on the same line,
                    // because "." does not match a newline.
                    if (Regex.Match(section, "http\\:.*torrent").Success)
                    {
                        torrentUrl = Regex.Match(section, "http\\:.*torrent").ToString();
                    }

                    // Game entries come from the section holding "#HASHFILES=" followed by digits.
                    // The number is only a marker here: nothing compares it with the count of
                    // entries.
                    if (Regex.Match(section, "#HASHFILES=[0-9]{1,}").Success)
                    {
                        String[] sectionLines = section.Split(("\n").ToCharArray(), StringSplitOptions.RemoveEmptyEntries);


                        foreach (string line in sectionLines)

                            if (!Regex.Match(line, "#HASHFILES=[0-9]{1,}").Success)
                            {
                                String[] hashInfo = Regex.Split(line, "\\s*\\*");

                                if (hashInfo.Length.Equals(2) && Regex.Match(hashInfo[0], "[a-f0-9]{40}").Success)
                                {

                                    Array.Resize(ref gameUpdateInformationHash, gameUpdateInformationHash.Length + 1);
                                    gameUpdateInformationHash[gameUpdateInformationHash.Length - 1] = Regex.Replace(hashInfo[0], @"\r\n?|\n", "");

                                    Array.Resize(ref gameUpdateInformationFile, gameUpdateInformationFile.Length + 1);
                                    gameUpdateInformationFile[gameUpdateInformationFile.Length - 1] = Regex.Replace(hashInfo[1], @"\r\n?|\n", "");
                                }

                            }
                    }

                }
            }
          else
          { return false;
          }
          
            // Returns true if any group holds data. torrentUrl is never cleared, so a URL from an
            // earlier call also counts.
            return gameUpdateInformationFile.Length > 0 || gameUpdateInformationHash.Length > 0 || !string.IsNullOrEmpty(torrentUrl) || selfUpdateInformationFile.Length > 0 || selfUpdateInformationHash.Length > 0;
        }
    }
    
}
