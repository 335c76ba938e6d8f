/*
 * Verifies files on disk against expected SHA-1 digests written as lowercase hex. CheckFile tests
 * one file. CheckAll walks paired arrays, where hashInfo[i] is the digest for fileNames[i], and
 * fails on the first missing or mismatched file. Both hash the full file contents and compare the
 * result to the expected text with CompareTo.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Updater

{
    public class HashCehcks
    {



        public static bool CheckFile(string sha1hash, string filename)
        {
            // Relative names resolve against the process's current directory.
            string fullfilename = Path.GetFullPath(filename);

            if (File.Exists(fullfilename))
            {

                using (FileStream stream = File.OpenRead(fullfilename))
                {
                    try
                    {
                        SHA1Managed shaM = new SHA1Managed();
                        var fhash = shaM.ComputeHash(stream);
                        // BitConverter gives uppercase pairs such as "A1-B2". Removing the dashes
                        // and lowering gives "a1b2", so the expected hash must be 40 lowercase hex
                        // characters to match.
                        String hashstr = BitConverter.ToString(fhash).Replace("-", string.Empty);

                        if (sha1hash.CompareTo(hashstr.ToLower()) == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch ( Exception ) {
                        return false;
                    }

                  
                }
                 
            }
           
            // A missing file counts as a failed check.
            return false;
        }

        public static bool CheckAll(String[] hashInfo, String[] fileNames)
        {

            if ((hashInfo.Length > 0 ||  fileNames.Length > 0) || hashInfo.Length.Equals(fileNames.Length))
            {
                // Iteration is driven by hashInfo.Length, so each hash entry needs a file name at
                // the same index.
                for (int i = 0; i <= hashInfo.Length - 1; i++)
                {
                    string fullfilename = Path.GetFullPath(fileNames[i]);
                  
                    var sha1hash = hashInfo[i];
                    if (File.Exists(fullfilename))
                    {
                        using (FileStream stream = File.OpenRead(fullfilename))
                        {
                            try
                            {
                                SHA1Managed shaM = new SHA1Managed();
                              
                                var fhash = shaM.ComputeHash(stream);

                                String hashstr = BitConverter.ToString(fhash).Replace("-", string.Empty);

                                if (sha1hash.CompareTo((hashstr.ToLower())) != 0)
                                {
                                    return false; 
                                }
                            }
                            catch (Exception) { 

                                return false; 
                            }
                        }

                    }
                    else
                    {
                        // A missing file fails the whole set at once.
                        return false;
                    }


                }
                // Reached only when every listed file exists and matches its hash.
                return true;
            }
            return false;

        }




    }
}
