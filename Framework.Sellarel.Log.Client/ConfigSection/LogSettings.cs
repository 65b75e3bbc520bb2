namespace Framework.Sellarel.Log.Client.ConfigSection
{
    /// <summary>
    /// 配置表节点
    /// </summary>
    public class LogSettings
    {
        /// <summary>
        /// 日志组数
        /// </summary>
        public int LogGroupCount { get; set; }

        /// <summary>
        /// 是否开启日志
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 消费队列长度
        /// </summary>
        public int QueueLimit { get; set; }

        /// <summary>
        /// 写日志时间间隔
        /// </summary>
        public int WriteLogInterval { get; set; }

        /// <summary>
        /// 日志API地址
        /// </summary>
        public string Url { get; set; }
    }
}
