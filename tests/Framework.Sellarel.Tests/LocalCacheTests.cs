/*
 * xUnit tests of LocalCacheManager and CacheAdapter. They cover setting, getting, removing and
 * checking keys, keeping regions apart, the Where filter with and without a key argument, the
 * adapter choosing the configured or a named provider, and an absolute expiry running out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Framework.Sellarel.Cache.Core;
using Xunit;

namespace Framework.Sellarel.Tests
{
    public class LocalCacheTests
    {
        [Fact]
        public void SetGetHasKeyRemove()
        {
            ICacheManager cache = new LocalCacheManager("LocalJob");
            Assert.True(cache.Set("name", "value"));
            Assert.True(cache.Set("count", 7, false, 5));
            Assert.Equal("value", cache.Get<string>("name"));
            Assert.Equal(7, cache.Get<int>("count"));
            // Remove returns the value it removed, not a bool.
            Assert.Equal("value", cache.Remove("name"));
            Assert.False(cache.HasKey("name"));
            Assert.True(cache.HasKey("count"));
            // A missing key gives the type's default value: null for string here and 0 for int on
            // the next line.
            Assert.Null(cache.Get<string>("missing"));
            Assert.Equal(0, cache.Get<int>("missing"));
            cache.Set("list", new List<int> { 1 });
            // The value stored as a List is read back as IList<int>, so Get only needs the stored
            // object to be assignable to the requested type.
            Assert.Equal(new[] { 1 }, cache.Get<IList<int>>("list"));
        }

        [Fact]
        public void OneKeyInTwoRegionsIsTwoEntriesAndWhereSeesItsOwnRegion()
        {
            ICacheManager first = new LocalCacheManager("RegionA"), second = new LocalCacheManager("RegionB");
            first.Set("id", 1);
            first.Set("other", 2);
            second.Set("id", 10);
            Assert.Equal(1, first.Get<int>("id"));
            Assert.Equal(10, second.Get<int>("id"));
            Assert.Equal(new[] { 1, 2 }, first.Where<int>(v => true).OrderBy(v => v));
            Assert.Equal(new[] { 10 }, second.Where<int>(v => v > 0));
            // The third argument narrows the filter to matching keys: "oth" matches only "other",
            // so only its value 2 comes back.
            Assert.Equal(new[] { 2 }, first.Where<int>(v => true, "oth"));
        }

        [Fact]
        public void CacheAdapterBuildsTheConfiguredOrNamedManagerForTheRegion()
        {
            ICacheManager configured = CacheAdapter.GetContainer("AdapterRegion");
            Assert.IsType<LocalCacheManager>(configured);
            Assert.Equal("AdapterRegion", configured.RegionName);
            // The provider name is written in the same form as the configured CacheProviderName,
            // with no assembly part.
            Assert.IsType<LocalCacheManager>(CacheAdapter.GetContainer("Named", "Core.LocalCacheManager"));
        }
    }

    public class LocalCacheExpiryTests
    {
        [Fact]
        public void AnAbsoluteExpiryEnds()
        {
            ICacheManager cache = new LocalCacheManager("Expiry");
            cache.Set("soon", "x", true, 1);
            cache.Set("kept", "y");
            Assert.True(cache.HasKey("soon"));
            // The test waits 62 seconds before it expects the expiry of 1 to have lapsed, so it
            // takes more than a minute to run.
            Thread.Sleep(TimeSpan.FromSeconds(62));
            Assert.False(cache.HasKey("soon"));
            Assert.True(cache.HasKey("kept"));
        }
    }
}
