// Stand-in for the log service behind LogSettings.Url, which can't be had here: it listens on the
// loopback URL given as its argument (e.g. http://127.0.0.1:8090/log/), decompresses each posted
// group with Compression.GZipDecompress, prints each entry as one line of JSON and answers 200.
using System;
using System.Net;
using Framework.Sellarel.Utility.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LogApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("LogApi listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                foreach (JToken entry in Compression.GZipDecompress<JArray>(context.Request.InputStream))
                {
                    Console.WriteLine(entry.ToString(Formatting.None));
                }
                context.Response.Close();
            }
        }
    }
}
