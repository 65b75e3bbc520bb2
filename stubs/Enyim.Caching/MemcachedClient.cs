// Stand-in for the Enyim.Caching memcached client, which NuGet does not serve here. It holds only
// what Framework.Sellarel.Cache.Memcached calls, and talks memcached's text protocol over TCP to
// the server named by the appSetting "MemcachedServer" (host:port, 127.0.0.1:11211 by default).
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Enyim.Caching.Memcached;

namespace Enyim.Caching.Memcached
{
    /// <summary>
    /// 存储命令
    /// </summary>
    public enum StoreMode
    {
        Add,
        Replace,
        Set
    }

    /// <summary>
    /// 带CAS值的结果
    /// </summary>
    public struct CasResult<T>
    {
        public ulong Cas { get; set; }

        public T Result { get; set; }
    }
}

namespace Enyim.Caching
{
    public interface IMemcachedClient
    {
        T Get<T>(string key);

        bool TryGet(string key, out object value);

        bool TryGetWithCas(string key, out CasResult<object> value);

        CasResult<bool> Cas(StoreMode mode, string key, object value, ulong cas);

        CasResult<bool> Cas(StoreMode mode, string key, object value, DateTime expiresAt, ulong cas);

        CasResult<bool> Cas(StoreMode mode, string key, object value, TimeSpan validFor, ulong cas);

        bool Remove(string key);
    }

    public class MemcachedClient : IMemcachedClient
    {
        #region private
        /// <summary>
        /// 标志：0 为 UTF-8 字符串，1 为二进制序列化的对象
        /// </summary>
        private const int StringFlag = 0, ObjectFlag = 1;
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string host;
        private readonly int port;
        #endregion

        #region constructor
        public MemcachedClient()
        {
            // This stub reads the server from the appSetting MemcachedServer, while Enyim's
            // parameterless constructor reads the enyim.com/memcached configuration section.
            string[] server = (ConfigurationManager.AppSettings["MemcachedServer"] ?? "127.0.0.1:11211").Split(':');
            host = server[0];
            port = int.Parse(server[1]);
        }
        #endregion

        #region public
        public T Get<T>(string key)
        {
            object value;
            return TryGet(key, out value) ? (T)value : default(T);
        }

        public bool TryGet(string key, out object value)
        {
            CasResult<object> result;
            bool found = TryGetWithCas(key, out result);
            value = result.Result;
            return found;
        }

        public bool TryGetWithCas(string key, out CasResult<object> value)
        {
            value = new CasResult<object>();
            // Every call here opens a new TcpClient and closes it afterwards, while Enyim keeps
            // pooled sockets for each server.
            using (TcpClient client = new TcpClient(host, port))
            {
                Stream stream = new BufferedStream(client.GetStream());
                Send(stream, "gets " + key + "\r\n", null);
                // VALUE <key> <flags> <bytes> <cas>, or END when the key is missing.
                string[] header = ReadLine(stream).Split(' ');
                if (header[0] != "VALUE")
                {
                    return false;
                }
                byte[] data = new byte[int.Parse(header[3]) + 2];
                for (int read = 0; read < data.Length;)
                {
                    read += stream.Read(data, read, data.Length - read);
                }
                value.Cas = ulong.Parse(header[4]);
                value.Result = header[2] == StringFlag.ToString()
                    ? Encoding.UTF8.GetString(data, 0, data.Length - 2)
                    : new BinaryFormatter().Deserialize(new MemoryStream(data, 0, data.Length - 2));
                return true;
            }
        }

        public CasResult<bool> Cas(StoreMode mode, string key, object value, ulong cas)
        {
            return Store(mode, key, value, 0, cas);
        }

        public CasResult<bool> Cas(StoreMode mode, string key, object value, DateTime expiresAt, ulong cas)
        {
            return Store(mode, key, value, (long)(expiresAt.ToUniversalTime() - UnixEpoch).TotalSeconds, cas);
        }

        public CasResult<bool> Cas(StoreMode mode, string key, object value, TimeSpan validFor, ulong cas)
        {
            return Store(mode, key, value, (long)validFor.TotalSeconds, cas);
        }

        public bool Remove(string key)
        {
            return Command("delete " + key + "\r\n", null) == "DELETED";
        }
        #endregion

        #region Help Method
        /// <summary>
        /// 发送存储命令：有CAS值时用cas，否则用StoreMode对应的命令
        /// </summary>
        private CasResult<bool> Store(StoreMode mode, string key, object value, long expiry, ulong cas)
        {
            byte[] data;
            int flag = value is string ? StringFlag : ObjectFlag;
            if (flag == StringFlag)
            {
                data = Encoding.UTF8.GetBytes((string)value);
            }
            else
            {
                MemoryStream ms = new MemoryStream();
                new BinaryFormatter().Serialize(ms, value);
                data = ms.ToArray();
            }
            string command = cas > 0 ? "cas" : mode.ToString().ToLowerInvariant();
            string line = string.Format("{0} {1} {2} {3} {4}{5}\r\n", command, key, flag, expiry, data.Length, cas > 0 ? " " + cas : "");
            return new CasResult<bool> { Cas = cas, Result = Command(line, data) == "STORED" };
        }

        /// <summary>
        /// 发送一条命令并返回服务器的应答行
        /// </summary>
        private string Command(string line, byte[] data)
        {
            using (TcpClient client = new TcpClient(host, port))
            {
                Stream stream = client.GetStream();
                Send(stream, line, data);
                return ReadLine(stream);
            }
        }

        private static void Send(Stream stream, string line, byte[] data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line);
            stream.Write(bytes, 0, bytes.Length);
            if (data != null)
            {
                stream.Write(data, 0, data.Length);
                stream.Write(new byte[] { 13, 10 }, 0, 2);
            }
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder builder = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n' && b != -1; b = stream.ReadByte())
            {
                if (b != '\r')
                {
                    builder.Append((char)b);
                }
            }
            return builder.ToString();
        }
        #endregion
    }
}
