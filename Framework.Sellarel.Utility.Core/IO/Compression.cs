/*
 * Turns any object into a gzip-compressed JSON stream and back. GZipCompress serializes to JSON,
 * encodes it as UTF-8, compresses it in memory and returns a fresh stream. GZipDecompress reads a
 * whole stream, gunzips it, decodes the UTF-8 text in chunks, parses the JSON and converts it to
 * T, so the two methods are inverses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace Framework.Sellarel.Utility.Core.IO
{
    public class Compression
    {
        /// <summary>
        /// 压缩对象
        /// </summary>
        /// <param name="logs">日志List</param>
        /// <returns>压缩后的流</returns>
        public static Stream GZipCompress(Object logs)
        {

            // Serialized as JSON first.
            byte[] source = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(logs));

            byte[] newBytes = null;

            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream newStream = new GZipStream(ms, CompressionMode.Compress))
                {
                    newStream.Write(source, 0, source.Length);
                    // Closing the gzip stream writes its final block and footer into ms; ToArray
                    // before this would return truncated data.
                    newStream.Close();
                }
                ms.Close();
                // ToArray still works on a closed MemoryStream, so the bytes are taken after
                // Close.
                newBytes = ms.ToArray();
            }

            // The new stream starts at position 0, so a caller, or GZipDecompress, can read it
            // from the start.
            return new MemoryStream(newBytes);
        }


        /// <summary>
        /// GZip解压缩
        /// </summary>
        /// <param name="compressedMemoryStream">GZip压缩后的MemoryStream</param>
        /// <returns>解压缩后的对象</returns>
        public static T GZipDecompress<T>(Stream compressedMemoryStream)
        {
            T data = default(T);

            MemoryStream memoryStreamTemp = new MemoryStream();
            // CopyTo reads from the stream's current position, so the compressed data must begin
            // there.
            compressedMemoryStream.CopyTo(memoryStreamTemp);
            byte[] compressedBytes = memoryStreamTemp.ToArray();

            const int bufferSize = 4096;
            byte[] temp = new byte[bufferSize];
            int count = 0;
            StringBuilder sb = new StringBuilder();
            // The decoder keeps a multi-byte UTF-8 character that is split across two reads.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[bufferSize];

            using (MemoryStream ms = new MemoryStream(compressedBytes))
            {
                using (GZipStream decompressedStream = new GZipStream(ms, CompressionMode.Decompress))
                {
                    while ((count = decompressedStream.Read(temp, 0, temp.Length)) > 0)
                    {
                        // GetChars returns the number of characters it produced, at most one per
                        // byte, so chars never overflows.
                        sb.Append(chars, 0, decoder.GetChars(temp, 0, count, chars, 0));
                    }
                    decompressedStream.Close();
                    // Empty content or a compressed null gives null here, which leaves default(T).
                    dynamic jsonData = JsonConvert.DeserializeObject(sb.ToString());
                    // The cast to object makes the null check a plain reference comparison;
                    // otherwise the parsed token is converted to T.
                    data = (object)jsonData == null ? default(T) : jsonData.ToObject<T>();
                }
            }
            return data;
        }
    }
}
