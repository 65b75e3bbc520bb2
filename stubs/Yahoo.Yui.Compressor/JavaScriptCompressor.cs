// Stand-in for the YUI compressor's JavaScriptCompressor, which NuGet does not serve here. It holds
// only what the StaticResource handlers call and hands the work on to NUglify.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using NUglify;
using NUglify.JavaScript;

namespace Yahoo.Yui.Compressor
{
    public class JavaScriptCompressor
    {
        private readonly string javascript;

        public JavaScriptCompressor(string javascript, bool verbose, Encoding encoding, CultureInfo culture)
        {
            this.javascript = javascript;
        }

        /// <summary>
        /// 压缩脚本；脚本有错误时抛出NUglify的第一个错误
        /// </summary>
        /// <param name="obfuscate">是否重命名局部变量</param>
        /// <param name="preserveAllSemicolons">是否保留分号</param>
        /// <param name="disableOptimizations">只去掉空白和注释，不改写代码</param>
        /// <param name="lineBreakPosition">换行的列位置</param>
        /// <returns>压缩后的脚本</returns>
        public string Compress(bool obfuscate, bool preserveAllSemicolons, bool disableOptimizations, int lineBreakPosition)
        {
            CodeSettings settings = new CodeSettings
            {
                // Without MinifyCode only whitespace and comments are removed; its setter also
                // resets LocalRenaming, so it comes first.
                MinifyCode = !disableOptimizations,
                LocalRenaming = obfuscate ? LocalRenaming.CrunchAll : LocalRenaming.KeepAll,
                TermSemicolons = preserveAllSemicolons,
                LineBreakThreshold = lineBreakPosition
            };
            UglifyResult result = Uglify.Js(javascript, settings);
            if (result.HasErrors)
            {
                throw new InvalidOperationException(result.Errors.First(e => e.IsError).Message);
            }
            return result.Code;
        }
    }
}
