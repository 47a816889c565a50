using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BribeRen;
using BribeRen.Model;
using Util;
using Xunit;

// The program keeps its state in static classes (Shared, Session, Database): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestProgram
    {
        /// <summary>Starts an asynchronous call of the program and waits for its callback.</summary>
        public static T Wait<T>(Action<Action<T>> call)
        {
            T result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                call(value => { result = value; done.Set(); });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no callback");
            }
            return result;
        }
    }

    /// <summary>
    /// A test of the program wired as its start does (App and the first lines of MainWindow), on a new user folder
    /// that is removed when the test ends.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        private readonly string dataHome = Path.Combine(Path.GetTempPath(), "prinotor-tests", Guid.NewGuid().ToString());

        protected ProgramTest()
        {
            // Mono puts LocalApplicationData, the parent of the user folder, under XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Eldavex.Setup();
            Cryptography.Setup(Shared.Keys.CryptographySalt, Shared.Keys.CryptographyVector);
            FileLog.Setup(Shared.Config.LogFilePath);
            Database.Initialize();
            // WMI does not exist on Mono: store the device id the way Session does after generating it.
            Database.SetGeneralValue(GeneralValue.Key.DeviceId, Cryptography.Encrypt("TESTDEVICE", Shared.Keys.DeviceIdEncryptionKey));
            // what the test before left in Session's static state
            Session.User = null;
            Session.Password = null;
            Session.ProducerGuid = null;
            Session.BestellfixToken = null;
            Session.BestellfixTokenExpiryDate = null;
            Session.LoggedIn = false;
            Session.ProducersForLogin = null;
            Session.wipeMediathek = Session.wipeExpert = Session.wipeBestellfix = Session.wipeBestellfixOrders = false;
            Session.ActionToPerformAfterUpdateFilesDownload = Session.ActionToPerformAfterExpertFilesDownload = Session.ActionToPerformAfterBestellfixFilesDownload = null;
            DownloadOperationList.Clear();
        }

        public virtual void Dispose()
        {
            Directory.Delete(dataHome, true);
        }
    }

    /// <summary>
    /// A test of the program pointed at its own loopback backend.
    /// </summary>
    public abstract class ProgramWithBackend : ProgramTest
    {
        protected readonly Backend backend = new Backend();

        protected ProgramWithBackend()
        {
            Shared.Config.BaseUrl = backend.Url;
            Shared.Config.TorberioBaseUrl = backend.Url + "/";
        }

        public override void Dispose()
        {
            backend.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// A loopback HTTP server answering the program's requests as the backend would (test data).
    /// </summary>
    public sealed class Backend : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public string Body;
            public WebHeaderCollection Headers;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<Request, Tuple<int, byte[], string>>> routes = new Dictionary<string, Func<Request, Tuple<int, byte[], string>>>();
        public readonly List<Request> Requests = new List<Request>();
        public readonly string Url;

        public Backend()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Answers "METHOD /path?query" with the status and body.</summary>
        public void On(string route, int status, string body, string contentType = "application/json")
        {
            On(route, status, Encoding.UTF8.GetBytes(body), contentType);
        }

        public void On(string route, int status, byte[] body, string contentType)
        {
            On(route, request => Tuple.Create(status, body, contentType));
        }

        public void On(string route, Func<Request, Tuple<int, byte[], string>> answer)
        {
            lock (routes) routes[route] = answer;
        }

        public Request Last(string route)
        {
            lock (Requests) return Requests.FindLast(r => r.Method + " " + r.PathAndQuery == route);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var request = new Request {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                    Headers = new WebHeaderCollection { context.Request.Headers }
                };
                lock (Requests) Requests.Add(request);
                Func<Request, Tuple<int, byte[], string>> answer;
                lock (routes) routes.TryGetValue(request.Method + " " + request.PathAndQuery, out answer);
                var reply = answer != null ? answer(request) : Tuple.Create(404, new byte[0], "text/plain");
                var bytes = reply.Item2;
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = reply.Item3;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
