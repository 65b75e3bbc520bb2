using Framework.Sellarel.Cache.Core.ConfigSection;
using Framework.Sellarel.Utility.Core;
using Framework.Sellarel.Utility.Core.Configuration;
using System;

namespace Framework.Sellarel.Cache.Core
{
    /// <summary>
    /// 缓存工厂
    /// </summary>
    public class CacheAdapter
    {
        #region  Public Methods
        /// <summary>
        /// 根据配置生成对应的缓存管理
        /// </summary>
        /// <param name="regionName"></param>
        /// <param name="cacheProviderName"></param>
        /// <returns></returns>
        public static ICacheManager GetContainer(string regionName, string cacheProviderName = "")
        {
            // The provider name is appended to the "Framework.Sellarel.Cache." namespace, so a
            // config value of "Core.LocalCacheManager" resolves to
            // "Framework.Sellarel.Cache.Core.LocalCacheManager"; a name passed in overrides the
            // configured one only when it is not blank.
            var typeName = string.Format("Framework.Sellarel.Cache.{0}", string.IsNullOrWhiteSpace(cacheProviderName) ? ConfigurationSectionHandler<CacheSettings>.Settings.CacheProviderName : cacheProviderName);
            Type type = Type.GetType(typeName);
            // The managers take the region name in their only constructor.
            return (ICacheManager)Activator.CreateInstance(type, regionName);
        }
        #endregion
    }
}
