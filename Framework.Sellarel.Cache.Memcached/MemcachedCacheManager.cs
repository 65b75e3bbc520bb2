/*
 * Stores, reads and deletes objects in memcached through one process-wide client. Every key is
 * scoped to a region by prefixing the region name given to the constructor. Writes first fetch the
 * item's CAS token and then write with it, choosing either an absolute or a relative expiry. Reads
 * and existence checks go straight to the client with the prefixed key.
 */
using Enyim.Caching;
using Enyim.Caching.Memcached;
using Framework.Sellarel.Cache.Core;
using System;
using System.Collections.Generic;

namespace Framework.Sellarel.Cache.Memcached
{
    public class MemcachedCacheManager : ICacheManager
    {
        // One client for every manager in the process, so creating a manager per region or per
        // request opens no further connections.
        private static readonly IMemcachedClient memcachedClient = new MemcachedClient();


        public MemcachedCacheManager(string bucket)
        {
            this.RegionName = bucket;
        }

        public string RegionName { get; private set; }

        public bool Set(string key, object value, bool isAbsoluteExpire = true, int expireMinutes = 0)
        {
            CasResult<object> casResult;
            // The token read here makes the following write succeed only if no other client
            // changed the item in between; otherwise the write fails and Set returns false.
            memcachedClient.TryGetWithCas(MergeKey(key), out casResult);
            CasResult<bool> setResult;
            if (isAbsoluteExpire)
            {
                // Zero or negative minutes picks the overload that passes no expiry time.
                if (expireMinutes > 0)
                {
                    setResult = memcachedClient.Cas(StoreMode.Set, MergeKey(key), value, DateTime.Now.AddMinutes(expireMinutes), casResult.Cas);
                }
                else
                {
                    setResult = memcachedClient.Cas(StoreMode.Set, MergeKey(key), value, casResult.Cas);
                }
            }
            else
            {
                if (expireMinutes > 0)
                {
                    // Here the TimeSpan counts from the moment of the write, not from a fixed
                    // clock time.
                    setResult = memcachedClient.Cas(StoreMode.Set, MergeKey(key), value, TimeSpan.FromMinutes(expireMinutes), casResult.Cas);
                }
                else
                {
                    setResult = memcachedClient.Cas(StoreMode.Set, MergeKey(key), value, casResult.Cas);
                }
            }

            return setResult.Result;
        }


        public T Get<T>(string key)
        {
            return memcachedClient.Get<T>(MergeKey(key));
        }

        public bool HasKey(string key)
        {
            object obj;
            return memcachedClient.TryGet(MergeKey(key), out obj);
        }

        public object Remove(string key)
        {
            object obj;
            // The value is read first so it can be returned; when the key is absent, no delete is
            // sent.
            var hasKey = memcachedClient.TryGet(MergeKey(key), out obj);
            if (hasKey)
            {
                memcachedClient.Remove(MergeKey(key));
            }
            return obj;
        }

        public IEnumerable<T> Where<T>(Func<T, bool> expression, string keyParam = "")
        {
            return default(IEnumerable<T>);
        }

        private string MergeKey(string key)
        {
            // Region "users" and key "42" give "users_42".
            return RegionName + "_" + key;
        }
    }

}
