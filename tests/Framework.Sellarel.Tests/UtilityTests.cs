/*
 * Tests the utility helpers: an XML round trip of a value that needs escaping, refusal of a DTD, a
 * gzip round trip of objects as JSON, and reading a configuration section named after its class.
 */
using System.IO;
using Framework.Sellarel.Cache.Core.ConfigSection;
using Framework.Sellarel.Utility.Core.Configuration;
using Framework.Sellarel.Utility.Core.IO;
using Framework.Sellarel.Utility.Core.Serialize;
using Xunit;

namespace Framework.Sellarel.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void XmlSerializeRoundTripsAClass()
        {
            // The value holds an ampersand, angle brackets and non-ASCII text, so escaping and
            // encoding both have to round-trip.
            string xml = XmlSerialize.Serialize(new CacheSettings { CacheProviderName = "缓存 & <Local>" });
            Assert.Contains("<CacheSettings", xml);
            Assert.Equal("缓存 & <Local>", XmlSerialize.Deserialize<CacheSettings>(xml).CacheProviderName);
        }

        [Fact]
        public void XmlDeserializeRejectsADtd()
        {
            // The DTD declares an entity, and deserializing must throw an XmlException instead of
            // expanding it.
            Assert.ThrowsAny<System.Xml.XmlException>(() => XmlSerialize.Deserialize<CacheSettings>(
                "<!DOCTYPE CacheSettings [<!ENTITY e \"x\">]><CacheSettings><CacheProviderName>&e;</CacheProviderName></CacheSettings>"));
        }

        [Fact]
        public void GZipRoundTripsAnObjectAsJson()
        {
            // Long enough that multi-byte characters straddle the 4096-byte reads.
            string text = new string('日', 5000) + "志";
            Stream compressed = Compression.GZipCompress(new[] { new CacheSettings { CacheProviderName = text } });
            Assert.Equal(text, Compression.GZipDecompress<CacheSettings[]>(compressed)[0].CacheProviderName);
        }

        [Fact]
        public void SettingsReadTheSectionNamedLikeTheClass()
        {
            // The test configuration is expected to hold a CacheSettings section with this
            // provider name, the same one LocalCacheTests relies on.
            Assert.Equal("Core.LocalCacheManager", ConfigurationSectionHandler<CacheSettings>.Settings.CacheProviderName);
        }
    }
}
