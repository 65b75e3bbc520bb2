/*
 * Collects log entries in a shared concurrent queue and sends them from one background thread that
 * the static constructor starts. On each pass the thread rereads LogSettings and sleeps for
 * WriteLogInterval. It then builds up to LogGroupCount groups of at most QueueLimit entries each,
 * gzips every group with Compression.GZipCompress and posts the bytes to settings.Url. If the
 * upload of a group throws, that group is dropped and not queued again.
 */
using Framework.Sellarel.Log.Client.ConfigSection;
using Framework.Sellarel.Utility.Core.Configuration;
using Framework.Sellarel.Utility.Core.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Framework.Sellarel.Log.Client
{
    /// <summary>
    /// 日志队列：后台线程按间隔把日志分组压缩后发送到日志API
    /// </summary>
    public static class LogQueue
    {
        /// <summary>
        /// 应用日志队列
        /// </summary>
        public static readonly ConcurrentQueue<dynamic> AppLogQueue = new ConcurrentQueue<dynamic>();

        static LogQueue()
        {
            // As a background thread it does not keep the process alive, so entries still queued
            // when the process ends are never sent.
            new Thread(Consume) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 每隔WriteLogInterval毫秒取出至多LogGroupCount组、每组至多QueueLimit条日志并发送
        /// </summary>
        private static void Consume()
        {
            while (true)
            {
                // The settings are read again on every pass, so changes to the shared settings
                // object take effect on the next cycle.
                LogSettings settings = ConfigurationSectionHandler<LogSettings>.Settings;
                Thread.Sleep(settings.WriteLogInterval);
                // With LogGroupCount 2 and QueueLimit 2, five queued entries leave as two groups
                // of two in one pass, and the fifth leaves a pass later.
                for (int i = 0; i < settings.LogGroupCount && !AppLogQueue.IsEmpty; i++)
                {
                    List<dynamic> group = new List<dynamic>();
                    dynamic appLog;
                    while (group.Count < settings.QueueLimit && AppLogQueue.TryDequeue(out appLog))
                    {
                        group.Add(appLog);
                    }
                    try
                    {
                        using (WebClient client = new WebClient())
                        using (MemoryStream body = (MemoryStream)Compression.GZipCompress(group))
                        {
                            client.UploadData(settings.Url, body.ToArray());
                        }
                    }
                    catch
                    {
                        // 发送失败的这一组日志丢弃
                    }
                }
            }
        }
    }
}
