/*
 * Merges the scripts named in the comma-separated source query value into one file at the path
 * given by newFile, and answers with an empty plain-text body. GetParam must run first, because it
 * fills the filePath and fileTarget fields that Deal then passes to GetJs and SaveJs. Both query
 * values, which must be present, have the prefix held in minus stripped before Server.MapPath, so
 * full addresses under that prefix and relative paths map to the same files.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace StaticResource
{
    public class MergeHandler : IHttpHandler
    {
        private Encoding encode = System.Text.Encoding.UTF8;
        private String[] filePath;
        private String fileTarget;
        /// <summary>
        /// Prefix removed from every incoming path before it is mapped to disk.
        /// </summary>
        private string minus = "http://localhost/webresource/";
        private void GetParam(HttpContext context)
        {
            fileTarget = context.Server.MapPath(context.Request["newFile"].Replace(minus, ""));
            filePath = context.Request["source"].Split(',');
        }
        private string GetJs(String[] jsLibs, HttpContext context)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var path in jsLibs)
            {
                // Contents are joined with no separator, in source order. GetScriptPath throws for
                // a mapped path outside the application root or not ending in .js, which aborts
                // the whole merge before anything is saved.
                builder.Append(File.ReadAllText(GetScriptPath(context.Server.MapPath(path.Replace(minus, ""))), encode));
            }
            return builder.ToString();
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
        private void SaveJs(string str, string filePath)
        {
            filePath = GetScriptPath(filePath);
            // The folder is found by removing the last path segment: C:\site\js\all.js has the
            // last segment all.js, leaving C:\site\js\ to create if it is missing.
            var newPath = filePath.Split(Path.DirectorySeparatorChar);
            var newFold = filePath.Replace(newPath[newPath.Length - 1], "");
            if (!Directory.Exists(newFold))
                Directory.CreateDirectory(newFold);
            // Passing false overwrites any existing target rather than appending to it.
            StreamWriter sw = new StreamWriter(filePath, false, encode);
            sw.Write(str);
            sw.Flush();
            sw.Close();
        }
        private void Deal(HttpContext context)
        {

            string jsStr = GetJs(filePath, context);
            SaveJs(jsStr, fileTarget);
        }

        public void ProcessRequest(HttpContext context)
        {
            GetParam(context);
            Deal(context);
            context.Response.ContentType = "text/plain";
            context.Response.Write("");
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
