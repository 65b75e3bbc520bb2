/*
 * Concatenates the scripts listed in the comma-separated src query value, writes the result to a
 * file under the JsFactory folder and returns the same text as plain text. ProcessRequest calls
 * mergeJS, which splits src, reads each file and then saves the merged text. Every read and the
 * write pass through GetScriptPath, which throws ArgumentException for any path outside the
 * application root or without a .js extension, so one bad entry ends the request before anything
 * is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Yahoo.Yui.Compressor;

namespace StaticResource
{
    public class JSFactory : IHttpHandler
    {
        /// <summary>
        /// Top folder, relative to the application, that receives the merged output files.
        /// </summary>
        const String jsFactoryFold = "JsFactory";
        public void ProcessRequest(HttpContext context)
        {
            string detail = mergeJS(context);
            context.Response.ContentType = "text/plain";
            context.Response.Write(detail);
        }
        private string mergeJS(HttpContext context)
        {
            // Without src nothing is read or written and the response body is empty.
            if (context.Request["src"] != null)
            {
                var src = context.Request["src"];
                var mergeStr = GetJs(GetSrcs(src), context);
                SaveJs(mergeStr, src, context);
                return mergeStr;
            }
            return "";
        }
        private string[] GetSrcs(string requestSrc)
        {
            return requestSrc.Split(',');
        }
        private string GetJs(String[] jsLibs, HttpContext context)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var path in jsLibs)
            {
                // Files are appended back to back with no separator, in the order they appear in
                // src.
                builder.Append(File.ReadAllText(GetScriptPath(context.Server.MapPath(path)), Encoding.UTF8));
            }
            return builder.ToString();
        }

        private void SaveJs(string str, string fileName, HttpContext context)
        {
            // Subfolder under JsFactory, taken from the fold query value and defaulting to min.
            var fold = context.Request["fold"] == null ? "min" : context.Request["fold"];
            StringBuilder builder = new StringBuilder();
            // The output name comes from src: "js/a.js,js/b.js" becomes "js-a.js,js-b.js", then
            // "js-a,js-b", saved as JsFactory/min/js-a,js-b.js when fold is absent.
            builder.AppendFormat("{0}/{1}/{2}.js", jsFactoryFold, fold, fileName.Replace("/", "-").Replace(".js", ""));
            StreamWriter sw = new StreamWriter(GetScriptPath(context.Server.MapPath(builder.ToString())), false, Encoding.UTF8);
            sw.Write(str);
            sw.Flush();
            sw.Close();
        }
        private static string GetScriptPath(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var appRoot = Path.GetFullPath(HttpRuntime.AppDomainAppPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(appRoot, StringComparison.OrdinalIgnoreCase)
                || !String.Equals(Path.GetExtension(fullPath), ".js", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(path);
            return fullPath;
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
