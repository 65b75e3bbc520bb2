/*
 * Keeps objects in the process-wide MemoryCache.Default, divided by region: each key passed in
 * gets the region name and an underscore in front before it reaches the cache. Set stores a value
 * with optional absolute or sliding expiry. Get, Remove and HasKey look up by the same prefixed
 * key. Where scans the whole cache for entries with the region prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace Framework.Sellarel.Cache.Core
{
    /// <summary>
    /// 本地缓存管理类
    /// </summary>
    public class LocalCacheManager : ICacheManager
    {
        #region public
        /// <summary>
        /// 区域名称
        /// </summary>
        public string RegionName { get; private set; }
        #endregion

        #region constructor
        /// <summary>
        /// 本地化缓存
        /// </summary>
        /// <param name="regionName"></param>
        public LocalCacheManager(string regionName)
        {
            this.RegionName = regionName;
            // Every instance in the process shares MemoryCache.Default, so only the RegionName
            // prefix keeps their entries apart.
            cache = MemoryCache.Default;
        }
        #endregion

        #region private
        ObjectCache cache;
        #endregion

        #region public
        public bool Set(string key, object value, bool isAbsoluteExpire = true, int expireMinutes = 0)
        {
            CacheItem item = new CacheItem(MergeKey(key), value);
            CacheItemPolicy policy = new CacheItemPolicy();
            // When expireMinutes is zero or less, no expiry is set and the item stays until it is
            // removed or evicted; with 10 and isAbsoluteExpire false, each access restarts a
            // ten-minute window.
            if(expireMinutes > 0)
            {
                if(isAbsoluteExpire)
                {
                    policy.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(expireMinutes);
                }
                else
                {
                    policy.SlidingExpiration = TimeSpan.FromMinutes(expireMinutes);
                }
            }
            // An existing entry under the same key is replaced, and true is returned either way.
            cache.Set(item, policy);
            return true;
        }

        public object Remove(string key)
        {
            // Returns the removed value, or null when the key was not present.
            return cache.Remove(MergeKey(key));
        }

        public T Get<T>(string key)
        {
            // A missing key gives default(T); a value that already is a T is returned as it is, and
            // any other is converted.
            object value = cache.Get(MergeKey(key));
            return value == null ? default(T) : value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        public bool HasKey(string key)
        {
            return cache.Contains(MergeKey(key));
        }

        public IEnumerable<T> Where<T>(Func<T, bool> expression, string keyParam = "")
        {
            var cacheEum = string.IsNullOrWhiteSpace(keyParam)
                ? cache.Where(k => k.Key.StartsWith(RegionName + "_"))
                : cache.Where(k => k.Key.StartsWith(RegionName + "_") && k.Key.Contains(keyParam));
            // Values are cast straight to T with no conversion, unlike Get, and the filter runs
            // lazily only when the result is enumerated.
            return cacheEum != null ? cacheEum.Select(k => (T)k.Value).Where(expression) : new List<T>();
        }
        #endregion

        #region Help Method
        /// <summary>
        /// 组合带区域名称的key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string MergeKey(string key)
        {
            // Region "orders" and key "42" give "orders_42", which matches the prefix that Where
            // filters on.
            return RegionName + "_" + key;
        }
        #endregion
    }
}
