using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Updater
{


    public class Http
    {

        public static string HttpRead(string protocol, string host, string target, string fileName, bool saveToFile)
        {
            try
            {
                System.Text.StringBuilder result = new System.Text.StringBuilder();
                byte[] buffer = new byte[8192];

                var req = WebRequest.Create(protocol + "://" + host + "/" + target);
                var response = (HttpWebResponse)req.GetResponse();

                using (Stream answer = response.GetResponseStream())
                {

                    int count = 0;
                    do
                    {
                        // Read returns 0 only at the end of the stream, which ends the loop, and a
                        // partial chunk is appended with its actual count. Decoding each chunk on
                        // its own works for ASCII because each byte maps to one character.
                        count = answer.Read(buffer, 0, buffer.Length);
                        if (count != 0)
                        {
                            result.Append(System.Text.Encoding.ASCII.GetString(buffer, 0, count));

                        }

                    } while (count > 0);


                    if (saveToFile)
                    {
                        // The file is overwritten with the same text that is returned. Write
                        // errors are ignored and do not change the return value.
                        using (StreamWriter fileWriter = new StreamWriter(Path.GetFullPath(fileName)))
                        {
                            try
                            {
                                fileWriter.Write(result.ToString());
                            }
                            catch (Exception ) { }
                        }
                        return result.ToString();
                    }
                    else
                    {
                        return result.ToString();
                    }


                }
            }
            catch (WebException we)
            {
                return "http Read error:" + we.Message;
            }

        }

    }
}
