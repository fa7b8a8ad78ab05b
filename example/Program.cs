/*
 * Posts one sample invoice to the web API URL given on the command line, with an optional key as
 * the second argument. It builds a JSON body from an address parsed out of display-name form and
 * Base64-encoded invoice XML, then sends it through Utils.PostData. It prints the reply or a
 * failure notice, logs either outcome, and finally prints the log folder beside the binaries.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using HoaDonTT78.Helpers;

namespace HoaDonTT78.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: mono example/bin/Debug/net48/Example.exe URL [KEY]");
                return;
            }

            string linkApi = args[0];
            // With no second argument the key is null, and the request goes out with no key.
            string authorizationKey = args.Length > 1 ? args[1] : null;

            var email = Utils.ParseEmail("Ke toan <ketoan@congty.vn>");
            var xml = Utils.Base64Encode("<HDon><SHDon>0001</SHDon></HDon>");
            var jsonInput = JsonConvert.SerializeObject(new { email = email, xml = xml });

            string content = Utils.PostData(linkApi, jsonInput, authorizationKey);
            // PostData is treated as failed when it gives an empty or null result; with a key, an
            // error status yields an empty string and a log line rather than an exception.
            if (string.IsNullOrEmpty(content))
            {
                Console.WriteLine("The call failed: the log says why.");
                Logs.WriteToLogFile("Example - linkApi: " + linkApi + " - call failed");
            }
            else
            {
                Console.WriteLine(content);
                Logs.WriteToLogFile("Example - linkApi: " + linkApi + " - reply: " + content);
            }

            Console.WriteLine("Log folder: " + Path.Combine(Logs.GetPathFolderBin(), "log"));
        }
    }
}
