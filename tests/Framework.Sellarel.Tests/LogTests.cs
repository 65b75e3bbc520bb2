/*
 * Tests the log client end to end. LogReceiver listens on LogSettings.Url, decompresses each
 * posted group into a JArray and queues it, and each test logs through Logger and then waits in
 * ReceiveUntil for an entry it just wrote. Through IClassFixture, xUnit shares one LogReceiver
 * across all tests of the class, so one test may read groups left over by an earlier one. Matching
 * on a unique Content value keeps the tests apart. The tests check the entry fields, the JSON
 * content of Debug and Error entries, the grouping limits and the IsEnabled switch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Framework.Sellarel.Log.Client;
using Framework.Sellarel.Log.Client.ConfigSection;
using Framework.Sellarel.Utility.Core.Configuration;
using Framework.Sellarel.Utility.Core.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Framework.Sellarel.Tests
{
    /// <summary>
    /// Receives the groups that LogQueue posts to LogSettings.Url, decompressed.
    /// </summary>
    public class LogReceiver : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<JArray> groups = new BlockingCollection<JArray>();

        public LogReceiver()
        {
            listener.Prefixes.Add(ConfigurationSectionHandler<LogSettings>.Settings.Url);
            listener.Start();
            // Runs until Dispose closes the listener; each request body is one gzipped JSON array
            // of entries.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        groups.Add(Compression.GZipDecompress<JArray>(context.Request.InputStream));
                        // Closing the response sends the default 200 status, so the client's
                        // UploadData returns without error.
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                    // GetContext throws once Dispose closes the listener.
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The groups received up to the one holding an entry that matches.
        /// </summary>
        public List<JArray> ReceiveUntil(Func<JToken, bool> match)
        {
            List<JArray> received = new List<JArray>();
            JArray group;
            // Waits up to ten seconds for each next group, so a longer gap ends in
            // TimeoutException. Groups before the match are returned as well, because entries the
            // test needs may sit in earlier groups.
            while (groups.TryTake(out group, 10000))
            {
                received.Add(group);
                if (group.Any(match))
                {
                    return received;
                }
            }
            throw new TimeoutException();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class LogTests : IClassFixture<LogReceiver>
    {
        private readonly LogReceiver receiver;

        public LogTests(LogReceiver receiver)
        {
            this.receiver = receiver;
        }

        [Fact]
        public void InfoKeepsTextAndDebugWritesAnObjectOrNullAsJson()
        {
            Logger.CreateLogger().Info("Area", "Title", "信息文本");
            Logger.CreateLogger().Debug("Some.Class", "Null", null);
            Logger.CreateLogger().Debug("Some.Class", "Method", new { Id = 5 });
            // Waits for the last entry logged. Because a single thread dequeues in order and posts
            // the groups one after another, the two earlier entries have arrived by then.
            List<JToken> entries = receiver.ReceiveUntil(e => (string)e["Content"] == "{\"Id\":5}").SelectMany(g => g).ToList();
            JToken info = entries.Single(e => (string)e["Content"] == "信息文本"), debug = entries.Last();
            Assert.Equal("20001", (string)info["AppId"]);
            Assert.Equal((int)LogLevelTypeEnum.Info, (int)info["Level"]);
            Assert.Equal("Area", (string)info["ClassName"]);
            Assert.Equal("Title", (string)info["MethodName"]);
            Assert.False(string.IsNullOrEmpty((string)info["Ip"]));
            DateTime.ParseExact((string)info["CreatedDate"], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // A null message is written as the JSON text null.
            Assert.Equal("null", (string)entries.Single(e => (string)e["MethodName"] == "Null")["Content"]);
            Assert.Equal((int)LogLevelTypeEnum.Debug, (int)debug["Level"]);
            Assert.Equal("Some.Class", (string)debug["ClassName"]);
            Assert.Equal("Method", (string)debug["MethodName"]);
        }

        [Fact]
        public void ErrorWritesTheExceptionAsJsonWithClassAndMethodFromTheTargetSite()
        {
            try
            {
                throw new InvalidOperationException("日志错误");
            }
            catch (Exception ex)
            {
                Logger.CreateLogger().Error(ex);
            }
            // The last entry of the last group is the matching Error, because nothing is logged
            // after it in this test.
            JToken error = receiver.ReceiveUntil(e => (int)e["Level"] == (int)LogLevelTypeEnum.Error).Last().Last();
            Assert.Equal("日志错误", (string)JObject.Parse((string)error["Content"])["Message"]);
            // The exception is thrown in this method, so its TargetSite gives this class and this
            // method name.
            Assert.Equal(typeof(LogTests).FullName, (string)error["ClassName"]);
            Assert.Equal(nameof(ErrorWritesTheExceptionAsJsonWithClassAndMethodFromTheTargetSite), (string)error["MethodName"]);
        }

        [Fact]
        public void GroupsFollowQueueLimitAndLogGroupCount()
        {
            for (int i = 0; i < 5; i++)
            {
                Logger.CreateLogger().Event("Area", "Group", "group" + i);
            }
            List<JArray> groups = receiver.ReceiveUntil(e => (string)e["Content"] == "group0");
            // Timing starts once the first group has arrived, so the elapsed time measures the
            // wait until a later pass.
            Stopwatch watch = Stopwatch.StartNew();
            groups.AddRange(receiver.ReceiveUntil(e => (string)e["Content"] == "group4"));
            // Only entries whose Content starts with "group" are counted, since groups may also
            // carry entries left from other tests.
            Assert.Equal(5, groups.Sum(g => g.Count(e => ((string)e["Content"]).StartsWith("group"))));
            // Each group holds one or two entries, which fits a QueueLimit of 2. A group stays
            // smaller when the queue runs dry while it is being filled.
            Assert.All(groups, g => Assert.InRange(g.Count, 1, 2));
            Assert.Contains(groups, g => g.Count == 2);
            // Two groups of two leave per interval, so the fifth entry waits for a second one.
            Assert.True(watch.ElapsedMilliseconds >= 400, watch.ElapsedMilliseconds.ToString());
        }

        [Fact]
        public void NothingIsQueuedWhenLoggingIsDisabled()
        {
            LogSettings settings = ConfigurationSectionHandler<LogSettings>.Settings;
            // The settings object is shared, so changing IsEnabled here changes what Logger does;
            // it is switched back before the next call so later tests still get their entries.
            settings.IsEnabled = false;
            Logger.CreateLogger().Info("Area", "Title", "disabled");
            settings.IsEnabled = true;
            Logger.CreateLogger().Info("Area", "Title", "enabled");
            List<JArray> groups = receiver.ReceiveUntil(e => (string)e["Content"] == "enabled");
            // "enabled" was logged after "disabled" and entries arrive in order, so "disabled"
            // would already be among these groups if it had been queued.
            Assert.DoesNotContain(groups.SelectMany(g => g), e => (string)e["Content"] == "disabled");
        }
    }
}
