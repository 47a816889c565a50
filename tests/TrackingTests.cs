using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BribeRen;
using BribeRen.UsageTracking;
using Newtonsoft.Json.Linq;
using Util;
using Xunit;

namespace Tests
{
    public class TrackingTests : ProgramWithBackend
    {
        public TrackingTests()
        {
            Session.User = "anna@example.com";
            Session.Password = "secret";
        }

        /// <summary>Creates the provider as the start does and waits until it has its device id (it sends nothing before).</summary>
        private static void StartTracker(string url)
        {
            var tracker = new SicUsageTracker(url);
            var deviceId = typeof(UsageTracker).GetProperty("DeviceId", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(SpinWait.SpinUntil(() => deviceId.GetValue(tracker) != null, TimeSpan.FromSeconds(10)));
            // then its worker looks at the queue once more: let it finish before tracking from here
            Thread.Sleep(200);
            UsageTracker.Provider = tracker;
        }

        /// <summary>The statistics the service received, once count of them have come.</summary>
        private List<JObject> Received(int count)
        {
            Assert.True(SpinWait.SpinUntil(() => { lock (backend.Requests) return backend.Requests.Count >= count; }, TimeSpan.FromSeconds(10)));
            Assert.True(SpinWait.SpinUntil(() => UsageTracker.Provider.EventQueue.Count == 0, TimeSpan.FromSeconds(10)));
            lock (backend.Requests) return backend.Requests.Select(request => JObject.Parse(request.Body)).ToList();
        }

        [Fact]
        public void EventsReachTheStatisticsServiceInItsForm()
        {
            var answer = new ManualResetEventSlim();
            backend.On("POST /statistics", request => { answer.Wait(TimeSpan.FromSeconds(10)); return Tuple.Create(200, new byte[0], "application/json"); });
            StartTracker(backend.Url + "/statistics");

            UsageTracker.Provider.Track("App_Started");
            // queued behind the first while it is being sent
            UsageTracker.Provider.Track("Settings");
            UsageTracker.Provider.Track("Show_Asset", new Dictionary<string, string> { { "id", "7" } });
            answer.Set();

            var sent = Received(2);
            Assert.Equal(2, sent.Count);
            Assert.Equal(new[] { "anna@example.com", "secret", "windows_desktop_app", Shared.Config.VersionSemVer, Session.DeviceId },
                new[] { "username", "password", "platform", "app_version", "device_id" }.Select(key => (string)sent[0][key]));
            Assert.Equal("Appstart", (string)sent[0]["statistics"][0]["type"]);
            var view = sent[1]["statistics"].Single();
            Assert.Equal(new[] { "View", "Asset", "7", "1" }, new[] { "type", "reference", "reference_id", "value" }.Select(key => (string)view[key]));
        }

        [Fact]
        public void EventsStayQueuedWhileTheServiceIsDownAndAreSentAfterTheNextStart()
        {
            StartTracker("http://127.0.0.1:9/statistics");
            UsageTracker.Provider.Track("Show_Product", new Dictionary<string, string> { { "id", "42" } });
            UsageTracker.Provider.Track("Search", new Dictionary<string, string> { { "term", "haustür" } });
            Assert.Equal(2, UsageTracker.Provider.EventQueue.Count);

            // MainWindow.window_Closing; then the next start loads the queue
            UsageTracker.Provider.EventQueue.Save(FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.TrackingEventQueueFilePath));
            backend.On("POST /statistics", 200, "");
            StartTracker(backend.Url + "/statistics");

            var statistics = Received(2).Select(body => body["statistics"].Single()).ToList();
            Assert.Equal(new[] { "SearchTerm haustür ", "View Product 42" },
                statistics.Select(s => string.Join(" ", s["type"], s["reference"], s["reference_id"])).OrderBy(s => s));
        }
    }
}
