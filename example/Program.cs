/*
 * Shows the cache and log clients working together. It gets a cache manager for the region
 * Example, from the provider named in the first argument or from configuration, then sets, reads
 * and removes keys. After that it writes one Info entry and one Error entry through Logger. The
 * closing sleep gives LogQueue's background thread time to post both entries before the process
 * exits.
 */
using System;
using System.Threading;
using Framework.Sellarel.Cache.Core;
using Framework.Sellarel.Log.Client;

namespace Example
{
    /// <summary>
    /// 示例：缓存与日志
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 参数：缓存提供程序名称，省略时取App.config的CacheSettings
        /// </summary>
        public static void Main(string[] args)
        {
            ICacheManager cache = CacheAdapter.GetContainer("Example", args.Length > 0 ? args[0] : "");
            Console.WriteLine("Cache manager: {0}, region {1}", cache.GetType().FullName, cache.RegionName);
            cache.Set("name", "Sellarel");
            cache.Set("count", 42, true, 10);
            Console.WriteLine("Get name = {0}, count = {1}", cache.Get<string>("name"), cache.Get<int>("count"));
            cache.Remove("count");
            Console.WriteLine("After Remove(count): HasKey(name) = {0}, HasKey(count) = {1}", cache.HasKey("name"), cache.HasKey("count"));

            Logger logger = Logger.CreateLogger();
            logger.Info("Example", "Main", "cache example finished");
            try
            {
                throw new InvalidOperationException("example error");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            Console.WriteLine("Logged one Info and one Error; waiting for LogQueue to deliver them");
            Thread.Sleep(3000);
        }
    }
}
