/*
 * Minifies every script under a source folder into a mirrored target folder and reports the
 * outcome as a JavaScript object literal. ProcessRequest calls GetHandle, which maps the target
 * and origin query values (defaulting to js\min and js\src) and lists all .js files recursively.
 * GetResponse then runs Zip, which compresses and saves each file and records sizes in the detail
 * text or error messages in errorList, counting successes in successNo. Because IsReusable is
 * false, these fields start fresh for each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Yahoo.Yui.Compressor;

namespace StaticResource
{
    public class ZipHandle : IHttpHandler
    {
        static readonly string min = Path.Combine("js", "min");
        static readonly string minM = Path.Combine("js", "min-merge");

        static readonly string src = Path.Combine("js", "src");
        static readonly string srcM = Path.Combine("js", "src-merge");

        private Encoding encode = System.Text.Encoding.UTF8;
        /// <summary>
        /// Braces are doubled for String.Format. Each entry renders as
        /// {name:"...",osize:120,tsize:80}, followed by a comma that Zip trims from the last entry.
        /// </summary>
        private string itemInfoTemplate = "{{name:\"{0}\",osize:{1},tsize:{2}}},";

        private List<String> errorList = new List<string>();
        private int successNo = 0;

        public void ProcessRequest(HttpContext context)
        {
            GetHandle(context);
            var detail = GetResponse(context);
            context.Response.ContentType = "application/x-javascript";
            context.Response.Write(detail);
        }
        private void GetHandle(HttpContext context)
        {
            target = context.Server.MapPath(String.IsNullOrEmpty(context.Request["target"]) ? min : context.Request["target"]);
            origin = context.Server.MapPath(String.IsNullOrEmpty(context.Request["origin"]) ? src : context.Request["origin"]);
            // Scans all subfolders of origin, so nested scripts are included, and their relative
            // layout is kept in the target.
            filePaths = Directory.GetFiles(origin, "*.js", System.IO.SearchOption.AllDirectories);
        }

        private String target;
        private String origin;
        private String[] filePaths;

        private string Zip()
        {
            StringBuilder detailBuilder = new StringBuilder();
            detailBuilder.Append("[");
            if (filePaths.Length > 0)
            {
                for (int i = 0; i < filePaths.Length; i++)
                {
                    try
                    {
                        string strJscript = File.ReadAllText(filePaths[i], encode);
                        JavaScriptCompressor jsCompressor = new JavaScriptCompressor(strJscript, false, encode, System.Globalization.CultureInfo.CurrentCulture);
                        // Passing int.MaxValue as the line-break position keeps the minified
                        // output on one line.
                        var cJs = jsCompressor.Compress(false, true, true, int.MaxValue);
                        // Maps the file into the target tree by replacing the origin prefix: with
                        // origin C:\site\js\src, the file C:\site\js\src\a\b.js is saved as
                        // C:\site\js\min\a\b.js.
                        SaveJs(cJs, filePaths[i].Replace(origin, target));
                        // osize and tsize are character counts of the source and minified text,
                        // not byte sizes.
                        detailBuilder.AppendFormat(itemInfoTemplate, HttpUtility.JavaScriptStringEncode(filePaths[i]), strJscript.Length, cJs.Length);
                        successNo++;
                    }
                    catch (Exception ex)
                    {
                        // A failing file is skipped and its message kept, so one bad script does
                        // not stop the rest. It counts toward total but not toward success.
                        errorList.Add(ex.Message);
                    }
                }
            }
            // With no entries, the last character is the opening bracket, so the result is [].
            if (detailBuilder[detailBuilder.Length - 1] == ',')
                detailBuilder.Remove(detailBuilder.Length - 1, 1);
            detailBuilder.Append("]");
            return detailBuilder.ToString();
        }
        private void SaveJs(string str, string filePath)
        {
            filePath = GetScriptPath(filePath);
            var newPath = filePath.Split(Path.DirectorySeparatorChar);
            var newFold = filePath.Replace(newPath[newPath.Length - 1], "");
            if (!Directory.Exists(newFold))
                Directory.CreateDirectory(newFold);
            StreamWriter sw = new StreamWriter(filePath, false, encode);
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
        private String GetError()
        {
            StringBuilder error = new StringBuilder();
            error.Append("[");
            foreach (var str in errorList)
            {
                // Messages are encoded with surrounding double quotes, unlike file names, whose
                // quotes come from the template.
                error.AppendFormat("{0},", HttpUtility.JavaScriptStringEncode(str, true));
            }
            if (error[error.Length - 1] == ',')
                error.Remove(error.Length - 1, 1);
            error.Append("]");
            return error.ToString();
        }

        private String GetResponse(HttpContext context)
        {
            // Zip runs in its own statement first so that successNo and errorList are complete
            // before the response is formatted.
            var detail = Zip();
            return String.Format("{{total:{0},success:{1},detail:{2},error:{3}}}", filePaths.Length, successNo, detail, GetError());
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
