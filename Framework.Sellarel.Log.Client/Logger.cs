/*
 * Turns log calls into queued application-log records. A static constructor runs once, building
 * the shared instance and caching this host's IPv4 address and the AppId setting. Each of the five
 * public methods reduces its input to a content string and passes it to WriteAppLog. WriteAppLog
 * enqueues one record only when the LogSettings section is enabled.
 */
using Framework.Sellarel.Utility.Core.Configuration;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Linq;
using Framework.Sellarel.Log.Client.ConfigSection;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace Framework.Sellarel.Log.Client
{
    public class Logger : ILog
    {
        private static Logger logger;
        /// <summary>
        /// Empty when the host name resolves to no IPv4 address, so records then carry an empty Ip.
        /// </summary>
        private static string localIpAddress;
        /// <summary>
        /// The fallback applies when the AppId setting is absent, so records never carry a null
        /// AppId.
        /// </summary>
        private static string appId;

        static Logger()
        {
            logger = new Logger();

            //获取本机IP
            IPHostEntry IpEntry = Dns.GetHostEntry(Dns.GetHostName());
            // A failing DNS lookup throws inside the static constructor, which surfaces as
            // TypeInitializationException on first use of Logger.
            IPAddress IpAddress = IpEntry.AddressList.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);
            localIpAddress = (IpAddress == null) ? string.Empty : IpAddress.ToString();

            //获取AppID
            appId = ConfigurationManager.AppSettings["AppId"] ?? "00000";
        }

        /// <summary>
        /// 创建日志类实例
        /// </summary>
        /// <returns></returns>
        public static Logger CreateLogger()
        {
            // Returns the instance built by the static constructor, so repeated calls give the
            // same object.
            return logger;
        }

        /// <summary>
        /// 调试
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="content"></param>
        public void Debug(string className, string methodName, dynamic content)
        {
            // Primitives and strings are logged as their ToString text, everything else, null
            // included, as JSON.
            WriteAppLog(LogLevelTypeEnum.Debug, className, methodName, ((object)content != null && (content.GetType().IsPrimitive || content.GetType() == typeof(string))) ? content.ToString() : JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// 信息
        /// </summary>
        /// <param name="area">区域</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public void Info(string area, string title, dynamic content)
        {
            // Same payload rule as Debug, with area stored as the record's ClassName and title as
            // MethodName; for example 42 gives "42", a string gives its raw text without JSON
            // quotes, and a decimal 1.5, not being primitive, goes through JSON and gives 1.5.
            WriteAppLog(LogLevelTypeEnum.Info, area, title, ((object)content != null && (content.GetType().IsPrimitive || content.GetType() == typeof(string))) ? content.ToString() : JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// 事件
        /// </summary>
        /// <param name="area">区域</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public void Event(string area, string title, dynamic content)
        {
            // Same formatting as Info; only the level differs.
            WriteAppLog(LogLevelTypeEnum.Event, area, title, ((object)content != null && (content.GetType().IsPrimitive || content.GetType() == typeof(string))) ? content.ToString() : JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// 错误
        /// </summary>
        /// <param name="exception">异常</param>
        public void Error(Exception exception)
        {
            string content = string.Empty;
            try
            {
                // If serialization throws, the catch substitutes a fixed message so the logging
                // call itself does not fail.
                content = JsonConvert.SerializeObject(exception);
            }
            catch
            {
                content = "序列化exception对象失败。";
            }

            // TargetSite is null for an exception that was never thrown, giving empty class and
            // method names; exception must not be null, because reading TargetSite on it would
            // throw.
            WriteAppLog(LogLevelTypeEnum.Error,
                exception.TargetSite == null ? string.Empty : exception.TargetSite.DeclaringType.FullName,
                exception.TargetSite == null ? string.Empty : exception.TargetSite.Name,
                content);
        }

        /// <summary>
        /// 致命的
        /// </summary>
        /// <param name="exception">异常</param>
        public void Fatal(Exception exception)
        {
            string content = string.Empty;
            try
            {
                content = JsonConvert.SerializeObject(exception);
            }
            catch
            {
                content = "序列化exception对象失败。";
            }

            // Identical to Error apart from the Fatal level.
            WriteAppLog(LogLevelTypeEnum.Fatal,
                exception.TargetSite == null ? string.Empty : exception.TargetSite.DeclaringType.FullName,
                exception.TargetSite == null ? string.Empty : exception.TargetSite.Name,
                content);
        }

        /// <summary>
        /// 写应用日志
        /// </summary>
        /// <param name="logLevelType">日志类型</param>
        /// <param name="className">类名</param>
        /// <param name="methodName">方法名</param>
        /// <param name="content">内容</param>
        private static void WriteAppLog(LogLevelTypeEnum logLevelType, string className, string methodName, string content)
        {
            //应用日志配置
            if (ConfigurationSectionHandler<LogSettings>.Settings.IsEnabled)
            {
                // Reached only when logging is enabled; otherwise the content string already built
                // by the caller is simply discarded.
                dynamic appLog = new ExpandoObject();

                appLog.AppId = appId;//应用程序编号
                appLog.ClassName = className;//完全限定名称，包括命名空间的名称
                // Local time with milliseconds on a 24-hour clock, so an hour of 14 prints as 14,
                // not 02.
                appLog.CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");//日期
                appLog.Content = content;//内容
                appLog.Ip = localIpAddress;//IP
                // Stored as the enum value itself, not as its name.
                appLog.Level = logLevelType;//级别
                appLog.MethodName = methodName;//调用该方法的方法名称

                // Only queues the record and returns; nothing in this method writes it out.
                LogQueue.AppLogQueue.Enqueue(appLog);
            }
        }
    }
}
