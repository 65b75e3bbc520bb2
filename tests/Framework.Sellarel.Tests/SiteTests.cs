/*
 * Tests the StaticResource site's handlers and pages over HTTP. The constructor walks up from the
 * test's base directory to the folder that contains StaticResource, then writes two scripts into a
 * new GUID-named folder under js/src. xUnit builds a new instance for every test, so each test
 * gets its own folder, and Dispose deletes it together with its twin under js/min. The tests cover
 * ZipHandle compressing the whole source tree, ZipHandleSingle's modes and path check, merging
 * through JSFactory and MergeHandler, and page rendering.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Framework.Sellarel.Tests
{
    /// <summary>
    /// Runs against the site that the README's test command starts (appSetting SiteUrl), on .js
    /// files written into a folder of its own under js/src and removed after.
    /// </summary>
    public class SiteTests : IDisposable
    {
        /// <summary>
        /// The script has a local variable, a comment and extra whitespace, so each minification
        /// mode leaves a visibly different result.
        /// </summary>
        private const string Script = "function add(first, second) {\n    var total = first + second;\n    return total; // sum\n}\n";
        private readonly string root, folder, source, minFolder;

        public SiteTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // If no ancestor folder has StaticResource, GetDirectoryName eventually returns null
            // and Path.Combine throws ArgumentNullException.
            while (!Directory.Exists(Path.Combine(dir, "StaticResource")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            root = Path.Combine(dir, "StaticResource");
            folder = "test" + Guid.NewGuid().ToString("N");
            source = Path.Combine(root, "js", "src", folder);
            minFolder = Path.Combine(root, "js", "min", folder);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.js"), Script);
            File.WriteAllText(Path.Combine(source, "b.js"), "var b = 'b';\n");
        }

        public void Dispose()
        {
            Directory.Delete(source, true);
            if (Directory.Exists(minFolder))
            {
                Directory.Delete(minFolder, true);
            }
        }

        private static string Get(string path)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(ConfigurationManager.AppSettings["SiteUrl"] + path);
            }
        }

        private string Single(string file, int mode)
        {
            // The full local path is sent, so the site has to run on the same machine and see this
            // folder.
            return Get("ZipHandleSingle.ashx?mode=" + mode + "&filePath=" + Uri.EscapeDataString(Path.Combine(source, file)));
        }

        [Fact]
        public void ZipHandleCompressesEverySourceIntoMinAndReportsErrors()
        {
            // A script with a syntax error is left out of js/min, and its message appears under
            // error in the report.
            File.WriteAllText(Path.Combine(source, "broken.js"), "function (");
            JObject report = JObject.Parse(Get("ZipHandle.ashx"));
            JToken a = report["detail"].Single(d => (string)d["name"] == Path.Combine(source, "a.js"));
            // osize is the source length; the script is plain ASCII, so its character count equals
            // its byte count.
            Assert.Equal(Script.Length, (int)a["osize"]);
            Assert.Contains(report["error"], e => ((string)e).StartsWith("Expected identifier"));
            // Names are kept, and the comment, the whitespace and the final semicolon are removed.
            Assert.Equal("function add(first,second){var total=first+second;return total}", File.ReadAllText(Path.Combine(minFolder, "a.js")));
            Assert.True(File.Exists(Path.Combine(minFolder, "b.js")));
            Assert.False(File.Exists(Path.Combine(minFolder, "broken.js")));
            Assert.Equal(Script, File.ReadAllText(Path.Combine(source, "a.js")));
            // A second run with explicit origin and target must still leave the source file
            // untouched.
            Get("ZipHandle.ashx?origin=~/js/src/" + folder + "&target=~/js/min/" + folder);
            Assert.Equal(Script, File.ReadAllText(Path.Combine(source, "a.js")));
        }

        [Fact]
        public void ZipHandleSingleRenamesLocalsOnlyInMode4()
        {
            // An empty response means success. Mode 1 keeps the names, and mode 4 renames the
            // parameters and lets the minifier drop the temporary total.
            Assert.Equal("", Single("a.js", 1));
            Assert.Equal("function add(first,second){var total=first+second;return total}", File.ReadAllText(Path.Combine(minFolder, "a.js")));
            Assert.Equal("", Single("a.js", 4));
            Assert.Equal("function add(n,t){return n+t}", File.ReadAllText(Path.Combine(minFolder, "a.js")));
        }

        [Fact]
        public void ZipHandleSingleRefusesAMissingOrOutsideFilePath()
        {
            Assert.Equal("参数错误", Get("ZipHandleSingle.ashx"));
            string outside = Path.Combine(Path.GetTempPath(), folder + ".js");
            File.WriteAllText(outside, Script);
            // A path outside the site root is not compressed: the handler echoes the path back and
            // the file stays unchanged.
            Assert.Equal(outside, Get("ZipHandleSingle.ashx?mode=4&filePath=" + Uri.EscapeDataString(outside)));
            Assert.Equal(Script, File.ReadAllText(outside));
            File.Delete(outside);
        }

        [Fact]
        public void JSFactoryReturnsAndSavesTheMergedSourcesOnceForARepeatedRequest()
        {
            string src = "js/src/" + folder + "/a.js,js/src/" + folder + "/b.js";
            // JSFactory joins the sources unchanged, in the order given.
            Assert.Equal(Script + "var b = 'b';\n", Get("JSFactory.ashx?src=" + src));
            // The repeated request must not fail or change the saved file.
            Get("JSFactory.ashx?src=" + src);
            // Slashes become dashes and ".js" is removed before one ".js" is appended, so
            // "js/src/F/a.js,js/src/F/b.js" is saved as "js-src-F-a,js-src-F-b.js".
            string saved = Path.Combine(root, "JsFactory", "min", src.Replace("/", "-").Replace(".js", "") + ".js");
            Assert.Equal(Script + "var b = 'b';\n", File.ReadAllText(saved));
            File.Delete(saved);
        }

        [Fact]
        public void MergeHandlerWritesTheMergedNewFile()
        {
            string dir = "js/src/" + folder + "/";
            // The merged/ subfolder does not exist yet, so the handler has to create it.
            Get("MergeHandler.ashx?source=" + dir + "a.js," + dir + "b.js&newFile=" + dir + "merged/all.js");
            Assert.Equal(Script + "var b = 'b';\n", File.ReadAllText(Path.Combine(source, "merged", "all.js")));
        }

        [Fact]
        public void PagesRenderAndZipListsFilesByShortNameWithoutMinFolders()
        {
            // The min folder is created so the test can check that the tree listing leaves it out.
            Directory.CreateDirectory(minFolder);
            string tree = Get("Zip.aspx");
            Assert.Contains("<span>a.js</span>", tree);
            Assert.Contains(">" + folder + "</label>", tree);
            Assert.DoesNotContain(">min</label>", tree);
            Assert.Contains("id=\"form1\"", Get("Default.aspx"));
            Assert.Contains("id=\"form1\"", Get("testPage/test.aspx"));
        }
    }
}
