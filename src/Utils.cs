/*
 * Static helpers for the rest of the program: posting JSON over HTTP, pulling addresses and names
 * out of email strings and Windows paths, moving and writing files, converting text to and from
 * Base64, making random codes, and lenient number and date parsing. Several methods catch their
 * own exceptions, log them through Logs.WriteToLogFile and return an empty string, zero, null or
 * the input, so callers learn of failure from the return value. The first PostData overload
 * instead lets exceptions reach the caller. GetFileNameRandom builds on GenerateOTPCode, and
 * WriteFile writes into the folder given by Logs.GetPathFolderBin.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net.Mail;
using System.Windows.Forms;

namespace HoaDonTT78.Helpers
{
    public class Utils
    {
        public static string PostData(string linkapi, string jsondata)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(linkapi);
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json; charset=utf-8";

                // The body is written and the writer closed before GetResponse is called, so the
                // request is sent complete before the response is awaited.
                using (var sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    sw.Write(jsondata);
                    sw.Flush();
                    sw.Close();

                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string content = sr.ReadToEnd();

                        return content;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the three-argument overload, failures reach the caller, including the
                // WebException that GetResponse raises for error status codes.
                throw ex;
            }
        }

        public static string PostData(string linkApi, string jsonInput, string authorizationKey)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(linkApi);
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json; charset=utf-8";
                // The key is sent exactly as given, so any scheme prefix such as "Bearer " must
                // already be part of authorizationKey.
                if (!string.IsNullOrEmpty(authorizationKey))
                {
                    httpWebRequest.Headers.Add("Authorization", authorizationKey);
                }
                using (var sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    sw.Write(jsonInput);
                    sw.Flush();
                    sw.Close();

                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        string content = sr.ReadToEnd();

                        return content;
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("PostUrl - linkApi: " + linkApi + " jsondata: "+ jsonInput+ " - ERROR: " + ex.Message);
            }

            // Reached only after a logged exception; a server that answers with an empty body
            // gives the same result, so callers cannot tell the two apart.
            return string.Empty;
        }

        public static string ParseEmail(string emailOrg)
        {
            try
            {
                if (string.IsNullOrEmpty(emailOrg))
                {
                    return string.Empty;
                }

                if (emailOrg.IndexOf(">") > 0)
                {
                    string[] array = emailOrg.Split('<');
                    var email = array[array.Length - 1].Replace(">", "");
                    return email;
                }
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("ParseEmail - emailOrg: " + emailOrg + " - ERROR: " + ex.Message);
            }

            return emailOrg;
        }

        public static void CreateDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("CreateDirectory - path: " + path + " - ERROR: " + ex.Message);
            }
        }

        public static void MoveFile(string pathFileOrg, string pathFileDes)
        {
            try
            {
                if (!File.Exists(pathFileOrg))
                {
                    return;
                }

                // File.Move throws when the destination already exists; that error is logged and
                // the source file stays where it was.
                File.Move(pathFileOrg, pathFileDes);
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("MoveFile - pathFileOrg: " + pathFileOrg + " - ERROR: " + ex.Message);
            }
        }

        public static string GetFolderEmail(string path)
        {
            try
            {
                if (!path.Contains("@"))
                {
                    return string.Empty;
                }

                var array = path.Split('\\');
                if (array.Length > 2)
                {
                    var email = array[array.Length - 2];
                    if(email.Contains("@") && email.Contains("."))
                    {
                        return email;
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("GetFolderEmail - path: " + path + " - ERROR: " + ex.Message);
            }

            return string.Empty;
        }

        public static string GetFileName(string path)
        {
            try
            {
                // A path with no backslash comes back whole, and a null path throws inside the
                // try, which logs the error and returns an empty string.
                var array = path.Split('\\');
                if (array.Length > 0)
                {
                    var fileName = array[array.Length - 1];
                    return fileName;
                }
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("GetFileName - path: " + path + " - ERROR: " + ex.Message);
            }

            return string.Empty;
        }

        public static string GetFileNameRandom(string oldFile)
        {
            try
            {
                // Keeps only the text before the first dot and always gives the result a .xml
                // extension: "inv.v2.pdf" with code "A1B2C" becomes "inv-A1B2C.xml".
                var array = oldFile.Split('.');
                var otp = Utils.GenerateOTPCode(5);
                var fileNew = string.Format("{0}-{1}.xml", array[0], otp);
                return fileNew;
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("GetFileNameRandom - oldFile: " + oldFile + " - ERROR: " + ex.Message);
            }

            return oldFile;
        }

        public static string Base64Decode(string base64EncodedData)
        {
            try
            {
                if (string.IsNullOrEmpty(base64EncodedData))
                {
                    return string.Empty;
                }

               
                // Text that is not valid Base64 throws FormatException, which is logged and gives
                // an empty result; the decoded bytes are read as UTF-8.
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("Base64Decode: " + base64EncodedData + " - ERROR: " + ex.Message);
            }

            return string.Empty;
        }

        // One Random serves every call, so codes made close together do not repeat; it is locked
        // because Random is not safe to share between threads.
        private static readonly Random rnd = new Random();

        public static string GenerateOTPCode(int intNumOfChar)
        {
            // 34 symbols, with U and V absent, so a five-character code has 34^5 = 45,435,424
            // possible values.
            string otpCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTXYZW";
            string otp = string.Empty;
            lock (rnd)
            {
                for (int k = 0; k < intNumOfChar; k++)
                {
                    // Random.Next excludes its upper bound, so Length lets every character be chosen.
                    otp = otp + otpCharacters.Substring(rnd.Next(0, otpCharacters.Length), 1);
                }
            }
            return otp;
        }

        public static int ParseToInt32(object obj)
        {
            // The value goes through ToString before Convert.ToInt32, so "42" gives 42. Input such
            // as "4.5", "abc" or a number outside the Int32 range throws inside the try and also
            // gives 0, so 0 covers both a real zero and bad input.
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return 0;
            }

            try
            {
                return Convert.ToInt32(obj.ToString());
            }
            catch
            { }

            return 0;
        }

        public static DateTime? ParseToDateTime(object obj)
        {
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return null;
            }

            try
            {
                // A DateTime passes straight through; a string is parsed with the current
                // culture's rules, and anything unparseable gives null.
                return Convert.ToDateTime(obj);
            }
            catch
            { }

            return null;
        }

        public static string Base64Encode(string data)
        {
            try
            {
                // Null and empty input both give an empty string, the same result Base64Decode
                // gives for them.
                if (string.IsNullOrEmpty(data))
                {
                    return string.Empty;
                }

                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(data);
                return System.Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception ex)
            {
                Logs.WriteToLogFile("Base64Encode: " + data + " - ERROR: " + ex.Message);
            }

            return string.Empty;
        }

        public static void WriteFile(string fileName, string content)
        {
            try
            {
                // The file goes beside the executing assembly, the same folder that
                // Logs.DeleteLogMail deletes from by name.
                var folder = Logs.GetPathFolderBin();
                if (!Directory.Exists(folder))
                {
                    return;
                }

                string path = Path.Combine(folder, fileName);
                // Both branches replace the whole content, but a new file gets a line terminator
                // after the content while an existing file is overwritten with the content alone;
                // any failure is ignored without being logged.
                if (!File.Exists(path))
                {
                    using (StreamWriter sw = new StreamWriter(path))
                    {
                        sw.WriteLine(content);
                        sw.Close();
                    }
                }
                else
                {
                    File.WriteAllText(path, content);
                }
            }
            catch
            {

            }
        }
    }
}
