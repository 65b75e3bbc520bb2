/*
 * Minifies one script named by the filePath query value and writes it to the matching min
 * location. The response is an empty plain-text body on success or an error message otherwise.
 * ProcessRequest derives the target path and reads an optional mode, then calls Zip, which reads
 * and compresses the file and hands the result to SaveJs. Any exception from that chain becomes
 * the response text. The file also declares MyTreeNode, the folder tree model built by the Zip
 * page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Web.Security;
using Yahoo.Yui.Compressor;


namespace StaticResource
{
    public class ZipHandleSingle : IHttpHandler
    {
        static readonly string min = Path.Combine("js", "min");
        static readonly string minM = Path.Combine("js", "min-merge");

        static readonly string src = Path.Combine("js", "src");
        static readonly string srcM = Path.Combine("js", "src-merge");
        private Encoding encode = System.Text.Encoding.UTF8;

        String ERROR = String.Empty;
        /// <summary>
        /// Compression mode, 1 unless the request sets mode. Zip maps each value to compressor
        /// options.
        /// </summary>
        int MODE = 1;
        public void ProcessRequest(HttpContext context)
        {
            if (context.Request["filePath"] != null)
            {
                var filePath = context.Request["filePath"].Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                // For example, js/src-merge/a.js becomes js\src-merge\a.js and then
                // js\min-merge\a.js on the first Replace, since js\src is a prefix of
                // js\src-merge.
                var targetPath = filePath.Replace(src, min).Replace(srcM, minM);
                if (context.Request["mode"] != null)
                {
                    // A value that does not parse sets MODE to 0, which turns on neither option in
                    // Zip.
                    int.TryParse(context.Request["mode"], out MODE);
                }
                try
                {
                    Zip(filePath, targetPath);
                }
                catch (Exception ex)
                {
                    // The exception message becomes the response body; an empty body therefore
                    // means success.
                    ERROR = ex.Message;
                }
            }
            else
            {
                ERROR = "参数错误";
            }
            context.Response.ContentType = "text/plain";
            context.Response.Write(ERROR);
        }
        private void Zip(String origin, String target)
        {
            // origin is not passed through Server.MapPath, so Path.GetFullPath in GetScriptPath
            // resolves it against the process's current directory before the application-root
            // check.
            string strJscript = File.ReadAllText(GetScriptPath(origin), encode);
            JavaScriptCompressor jsCompressor = new JavaScriptCompressor(strJscript, false, encode, System.Globalization.CultureInfo.CurrentCulture);
            // Modes 3 and 4 set the first compressor argument, and modes 1 and 3 set the third.
            // For example, mode 2 leaves both false, while mode 3 sets both.
            var reduceVar = MODE == 3 || MODE == 4;
            var optBool = MODE == 1 || MODE == 3;
            var cJs = jsCompressor.Compress(reduceVar, true, optBool, int.MaxValue);
            SaveJs(cJs, target);
        }
        private void SaveJs(string str, string filePath)
        {
            filePath = GetScriptPath(filePath);
            //创建文件夹
            var newPath = filePath.Split(Path.DirectorySeparatorChar);
            // Removing the file name leaves the folder path, which is created if it does not yet
            // exist.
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
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Folder node: PathName is the full folder path, FileList holds the .js files directly inside
    /// it, and SubNodeList is null when the folder has no subfolders.
    /// </summary>
    public class MyTreeNode
    {
        public string PathName { get; set; }

        public List<MyTreeNode> SubNodeList { get; set; }

        public String[] FileList { get; set; }
    }
}
