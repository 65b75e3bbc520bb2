namespace Framework.Sellarel.Cache.Core.ConfigSection
{
    /// <summary>
    /// 缓存配置节
    /// </summary>
    public class CacheSettings
    {
        #region public
        /// <summary>
        /// 缓存提供程序名称
        /// </summary>
        public string CacheProviderName { get; set; }
        #endregion
    }
}
