/*
 * Reads the configuration section named after T's simple type name and turns it into a T, caching
 * the result in a static field kept per closed generic type. When the configuration system parses
 * that section, it calls Create, which passes the section's full XML to the XML deserializer.
 */
using System.Configuration;
using System.Xml;
using Framework.Sellarel.Utility.Core.Serialize;

namespace Framework.Sellarel.Utility.Core.Configuration
{
    public class ConfigurationSectionHandler<T> : IConfigurationSectionHandler where T : class
    {
        private static T settings;
        public static T Settings
        {
            get
            {
                if (settings == null)
                {
                    // For example, a T named MySettings reads section "MySettings"; if the section
                    // is absent or yields another type, as gives null, which is not cached, so the
                    // next call looks again.
                    settings = ConfigurationManager.GetSection(typeof(T).Name) as T;
                }
                return settings;
            }
        }
        public virtual object Create(object parent, object configContext, XmlNode section)
        {
            return XmlSerialize.Deserialize<T>(section.OuterXml);
        }

    }
}
