// Stand-in for the invoice web API that Utils.PostData posts to: the real server can't be had here.
// It listens on the loopback URL given as its argument and answers each POST with the JSON it
// received and the Authorization header it got (or null); a body that is not JSON gets 400.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HoaDonTT78.Stubs
{
    public class InvoiceApiStub
    {
        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Invoice API stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string url)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(listener.GetContext());
                }
                catch (Exception ex)
                {
                    if (listener.IsListening)
                    {
                        Console.WriteLine("Invoice API stand-in - ERROR: " + ex.Message);
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string body;
            using (var sr = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = sr.ReadToEnd();
            }

            JObject reply;
            try
            {
                reply = new JObject { ["authorization"] = context.Request.Headers["Authorization"], ["received"] = JToken.Parse(body) };
                context.Response.StatusCode = 200;
            }
            catch (JsonReaderException ex)
            {
                reply = new JObject { ["error"] = ex.Message };
                context.Response.StatusCode = 400;
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
