using System;
using System.Collections.Generic;

namespace Framework.Sellarel.Cache.Core
{
    /// <summary>
    /// Every key passed to an implementation is scoped to RegionName, so the same key in two
    /// regions names two separate entries.
    /// </summary>
    public interface ICacheManager
    {
        #region public
        /// <summary>
        /// 区域名称
        /// </summary>
        string RegionName { get; }
        #endregion

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="isAbsoluteExpire"></param>
        /// <param name="expireMinutes"></param>
        /// <returns></returns>
        bool Set(string key, object value, bool isAbsoluteExpire = true, int expireMinutes = 0);
        /// <summary>
        /// 移除key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        object Remove(string key);
        /// <summary>
        /// 获取value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        T Get<T>(string key);
        /// <summary>
        /// 判断是否存在key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool HasKey(string key);
        /// <summary>
        /// 筛选符合条件的values
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="expression"></param>
        /// <param name="keyParam"></param>
        /// <returns></returns>
        IEnumerable<T> Where<T>(Func<T, bool> expression, string keyParam = "");
    }
}
