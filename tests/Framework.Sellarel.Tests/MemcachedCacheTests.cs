/*
 * Tests MemcachedCacheManager against a running memcached server. They cover round trips of a
 * string and of a serializable object, a second Set on an existing key, separate regions, and
 * building the manager through CacheAdapter. Each test takes a fresh region name built from a
 * GUID, so runs that share the server don't see each other's keys.
 */
using System;
using Framework.Sellarel.Cache.Core;
using Framework.Sellarel.Cache.Memcached;
using Xunit;

namespace Framework.Sellarel.Tests
{
    /// <summary>
    /// Runs against the memcached server that the README's test command starts on 127.0.0.1:11211.
    /// </summary>
    public class MemcachedCacheTests
    {
        /// <summary>
        /// The client stores values that are not strings with BinaryFormatter, which needs the type
        /// to be marked serializable.
        /// </summary>
        [Serializable]
        public class User
        {
            public string Name { get; set; }

            public int Age { get; set; }
        }

        private static string Region()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the region is one token of
            // letters and digits.
            return "Test" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void SetGetHasKeyRemoveOfAStringAndAnObject()
        {
            ICacheManager cache = new MemcachedCacheManager(Region());
            Assert.True(cache.Set("name", "缓存值"));
            Assert.True(cache.Set("user", new User { Name = "Li", Age = 30 }, true, 5));
            Assert.Equal("缓存值", cache.Get<string>("name"));
            User user = cache.Get<User>("user");
            Assert.Equal("Li", user.Name);
            Assert.Equal(30, user.Age);
            Assert.True(cache.HasKey("user"));
            // Remove returns the value it removed, here the string stored above.
            Assert.Equal("缓存值", cache.Remove("name"));
            Assert.False(cache.HasKey("name"));
            Assert.Null(cache.Get<string>("name"));
        }

        [Fact]
        public void ASecondSetReplacesTheValueThroughCas()
        {
            ICacheManager cache = new MemcachedCacheManager(Region());
            Assert.True(cache.Set("count", 1));
            // The key already exists, so this second store must succeed and replace 1 with 2.
            Assert.True(cache.Set("count", 2, false, 5));
            Assert.Equal(2, cache.Get<int>("count"));
        }

        [Fact]
        public void OneKeyInTwoRegionsIsTwoEntries()
        {
            string region = Region();
            ICacheManager first = new MemcachedCacheManager(region), second = new MemcachedCacheManager(region + "B");
            first.Set("id", "a");
            second.Set("id", "b");
            Assert.Equal("a", first.Get<string>("id"));
            Assert.Equal("b", second.Get<string>("id"));
        }

        [Fact]
        public void CacheAdapterBuildsAWorkingMemcachedManager()
        {
            // The name gives the type and then its assembly after the comma, unlike the Local
            // tests, which name the core manager without an assembly.
            ICacheManager cache = CacheAdapter.GetContainer(Region(), "Memcached.MemcachedCacheManager, Framework.Sellarel.Cache.Memcached");
            Assert.IsType<MemcachedCacheManager>(cache);
            cache.Set("key", "value");
            Assert.Equal("value", cache.Get<string>("key"));
        }
    }
}
