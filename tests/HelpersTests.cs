/*
 * Exercises the Utils and Logs helpers against the real file system and a local HTTP endpoint. Log
 * assertions read back today's daily log file, so each test writes a GUID-tagged message and looks
 * only for its own lines. The PostData tests start an InvoiceApiStub on a free loopback port,
 * which echoes the Authorization header and the parsed JSON body or answers 400. They stop it in
 * finally so its serving loop ends. File tests work in fresh temp folders or under GUID names, so
 * reruns never meet old files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using HoaDonTT78.Helpers;
using HoaDonTT78.Stubs;
using Xunit;

// The helpers share one log file, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HoaDonTT78.Helpers.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// The file name comes from the local date in yyyyMMdd form, so it matches the daily log
        /// only when both are named on the same day.
        /// </summary>
        private static string ReadLog()
        {
            var name = string.Format("log_{0}.txt", DateTime.Now.ToString("yyyyMMdd"));
            return File.ReadAllText(Path.Combine(Logs.GetPathFolderBin(), "log", name));
        }

        private static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "hoadon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Port 0 makes the OS pick an unused port, which is read back and released. The trailing
        /// slash is needed because HttpListener only accepts prefixes ending in one.
        /// </summary>
        private static string FreeLoopbackUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void WriteToLogFile_AppendsTimeStampedLineToDailyFile()
        {
            var message = "log test " + Guid.NewGuid();
            Logs.WriteToLogFile(message);
            // Two writes of the same message must give two lines, which proves the file is
            // appended to, not overwritten.
            Logs.WriteToLogFile(message);

            // Lines are split on \n and stripped of \r, so the check holds for either line ending.
            var lines = ReadLog().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.EndsWith(message)).ToList();
            Assert.Equal(2, lines.Count);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}: " + Regex.Escape(message) + "$", lines[0]);
        }

        [Fact]
        public void WriteFile_WritesAndReplaces_DeleteLogMail_DeletesAndIgnoresMissing()
        {
            var name = "mail-" + Guid.NewGuid().ToString("N") + ".txt";
            var path = Path.Combine(Logs.GetPathFolderBin(), name);

            Utils.WriteFile(name, "first content");
            // The first read tolerates trailing whitespace. The exact match after the shorter
            // second write shows the file is replaced, leaving no tail of "first content".
            Assert.Equal("first content", File.ReadAllText(path).TrimEnd());
            Utils.WriteFile(name, "second");
            Assert.Equal("second", File.ReadAllText(path));

            Logs.DeleteLogMail(name);
            Assert.False(File.Exists(path));
            // Deleting a file that no longer exists must not throw.
            Logs.DeleteLogMail(name);
        }

        [Fact]
        public void PostData_SendsJsonAndKeyToApi_AndReturnsReply()
        {
            var url = FreeLoopbackUrl();
            var listener = InvoiceApiStub.Start(url);
            try
            {
                // The stub re-serialises what it parsed, so compact JSON comes back unchanged. A
                // null key and the two-argument form both arrive as a null authorization.
                Assert.Equal("{\"authorization\":\"key-1\",\"received\":{\"so\":\"0001\"}}", Utils.PostData(url, "{\"so\":\"0001\"}", "key-1"));
                Assert.Equal("{\"authorization\":null,\"received\":{\"so\":2}}", Utils.PostData(url, "{\"so\":2}", null));
                Assert.Equal("{\"authorization\":null,\"received\":[1]}", Utils.PostData(url, "[1]"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PostData_OnErrorStatus_ThrowsWithoutKeyForm_AndLogsAndGivesEmptyWithKeyForm()
        {
            var url = FreeLoopbackUrl();
            var listener = InvoiceApiStub.Start(url);
            try
            {
                // The stub answers 400 to a body that is not JSON. The two-argument form lets the
                // WebException escape.
                Assert.Throws<WebException>(() => Utils.PostData(url, "not json"));

                var body = "not json " + Guid.NewGuid();
                // The keyed form swallows the error, returns an empty string and logs the URL and
                // body. The GUID keeps that log line unique.
                Assert.Equal(string.Empty, Utils.PostData(url, body, "key-1"));
                Assert.Contains("PostUrl - linkApi: " + url + " jsondata: " + body + " - ERROR: ", ReadLog());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ParseEmail_GetFolderEmail_GetFileName_ReadAddressesAndNames()
        {
            Assert.Equal("ketoan@congty.vn", Utils.ParseEmail("Ke toan <ketoan@congty.vn>"));
            Assert.Equal("plain text", Utils.ParseEmail("plain text"));
            Assert.Equal(string.Empty, Utils.ParseEmail(null));

            Assert.Equal("a@b.vn", Utils.GetFolderEmail(@"C:\inbox\a@b.vn\hd.xml"));
            // Only the folder directly holding the file counts. Here that folder is "other", so an
            // @ in the file name itself gives an empty result.
            Assert.Equal(string.Empty, Utils.GetFolderEmail(@"C:\inbox\other\a@b.vn.xml"));
            Assert.Equal(string.Empty, Utils.GetFolderEmail(@"a@b.vn\hd.xml"));
            Assert.Equal(string.Empty, Utils.GetFolderEmail(null));
            // A null path is logged as an empty string, hence the double space.
            Assert.Contains("GetFolderEmail - path:  - ERROR: ", ReadLog());

            Assert.Equal("hd.xml", Utils.GetFileName(@"C:\inbox\a@b.vn\hd.xml"));
            Assert.Equal(string.Empty, Utils.GetFileName(null));
        }

        [Fact]
        public void CreateDirectory_And_MoveFile_FileReceivedDocuments()
        {
            var folder = TempFolder();
            var target = Path.Combine(folder, "done");
            Utils.CreateDirectory(target);
            Assert.True(Directory.Exists(target));

            var from = Path.Combine(folder, "hd.xml");
            File.WriteAllText(from, "invoice");
            Utils.MoveFile(from, Path.Combine(target, "hd.xml"));
            Assert.False(File.Exists(from));
            Assert.Equal("invoice", File.ReadAllText(Path.Combine(target, "hd.xml")));

            // Moving a missing source neither throws nor creates the target.
            Utils.MoveFile(Path.Combine(folder, "missing.xml"), Path.Combine(target, "missing.xml"));
            Assert.False(File.Exists(Path.Combine(target, "missing.xml")));
        }

        [Fact]
        public void MoveFile_OntoExistingFile_LogsAndLeavesFile()
        {
            var folder = TempFolder();
            var from = Path.Combine(folder, "a.xml");
            var to = Path.Combine(folder, "b.xml");
            File.WriteAllText(from, "a");
            File.WriteAllText(to, "b");

            // The move onto an existing file fails and is logged, and both files keep their
            // content.
            Utils.MoveFile(from, to);

            Assert.Equal("a", File.ReadAllText(from));
            Assert.Equal("b", File.ReadAllText(to));
            Assert.Contains("MoveFile - pathFileOrg: " + from + " - ERROR: ", ReadLog());
        }

        [Fact]
        public void GenerateOTPCode_And_GetFileNameRandom_MakeCodesFromTheSet()
        {
            const string set = "0123456789ABCDEFGHIJKLMNOPQRSTXYZW";
            // With 34 symbols, the chance that a given one is absent from 2000 draws is
            // (33/34)^2000, about e^-59, so the reverse check is practically certain to pass.
            var code = Utils.GenerateOTPCode(2000);
            Assert.Equal(2000, code.Length);
            Assert.All(code, c => Assert.Contains(c, set));
            Assert.All(set, c => Assert.Contains(c, code));

            // Codes made one after another do not repeat, as a new Random for each call made them do.
            var codes = Enumerable.Range(0, 300000).Select(i => Utils.GenerateOTPCode(12)).ToList();
            // 12 characters over 34 symbols give about 2.4e18 codes. By the birthday bound, 300000
            // codes collide with odds near 2e-8, so any duplicate points to repeated seeding.
            Assert.Equal(codes.Count, codes.Distinct().Count());

            // The part before the first dot is kept, and a dash and five random characters are
            // added. The result always ends in .xml, whatever the source extension.
            Assert.Matches("^a-[0-9A-Z]{5}\\.xml$", Utils.GetFileNameRandom("a.b.pdf"));
            Assert.Null(Utils.GetFileNameRandom(null));
        }

        [Fact]
        public void Base64Encode_And_Decode_RoundTripUtf8Text()
        {
            var text = "Hóa đơn điện tử <HDon>số 0001</HDon>";
            var encoded = Utils.Base64Encode(text);
            // The result must equal the Base64 of the UTF-8 bytes, so the accented letters survive
            // the round trip.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)), encoded);
            Assert.Equal(text, Utils.Base64Decode(encoded));
            Assert.Equal(string.Empty, Utils.Base64Encode(""));
            Assert.Equal(string.Empty, Utils.Base64Decode(null));
        }

        [Fact]
        public void Base64Decode_OfInvalidText_LogsAndGivesEmpty()
        {
            var invalid = "not base64 " + Guid.NewGuid().ToString("N");
            // Text that is not valid Base64 gives an empty string and a log line quoting the
            // input.
            Assert.Equal(string.Empty, Utils.Base64Decode(invalid));
            Assert.Contains("Base64Decode: " + invalid + " - ERROR: ", ReadLog());
        }

        [Fact]
        public void ParseToInt32_And_ParseToDateTime_ConvertLooseValues()
        {
            Assert.Equal(42, Utils.ParseToInt32("42"));
            Assert.Equal(0, Utils.ParseToInt32(null));
            Assert.Equal(0, Utils.ParseToInt32("  "));
            // Any text that is not entirely an integer, including blank or partly numeric input,
            // gives 0 instead of an exception.
            Assert.Equal(0, Utils.ParseToInt32("12abc"));

            Assert.Equal(new DateTime(2024, 1, 15), Utils.ParseToDateTime("2024-01-15"));
            Assert.Null(Utils.ParseToDateTime(null));
            Assert.Null(Utils.ParseToDateTime(" "));
            // Null, blank or unparsable input gives null rather than a default date.
            Assert.Null(Utils.ParseToDateTime("not a date"));
        }
    }
}
