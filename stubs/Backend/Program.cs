// Stand-in for the manufacturer's servers (catalogue server, hub, usage statistics, Torberio/IDAS), not the real ones: it answers the program's requests from a data folder.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>An answer to a request: status code, body and the body's content type.</summary>
    class Answer
    {
        public int Status;
        public byte[] Body;
        public string ContentType;

        public static Answer Json(int status, object value)
        {
            return new Answer { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), ContentType = "application/json; charset=utf-8" };
        }

        /// <summary>A file's bytes, never as JSON: the program's downloads take a JSON answer for an error.</summary>
        public static Answer File(byte[] bytes, string path)
        {
            string type;
            switch (Path.GetExtension(path))
            {
                case ".zip": type = "application/zip"; break;
                case ".html": type = "text/html; charset=utf-8"; break;
                case ".txt": type = "text/plain; charset=utf-8"; break;
                case ".js": type = "application/javascript"; break;
                default: type = "application/octet-stream"; break;
            }
            return new Answer { Status = 200, Body = bytes, ContentType = type };
        }

        public static Answer Empty(int status)
        {
            return new Answer { Status = status, Body = new byte[0], ContentType = "text/plain" };
        }
    }

    /// <summary>The data folder: one user, a small catalogue with its files, the Bestellfix settings and static files.</summary>
    class Data
    {
        public readonly string Folder;

        public Data(string folder)
        {
            Folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
        }

        public string PathOf(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        /// <summary>A JSON file of the folder (its first line, a comment, is skipped).</summary>
        public JObject Read(string name)
        {
            return JObject.Parse(File.ReadAllText(PathOf(name)));
        }

        /// <summary>The user with this e-mail address (any case), or null.</summary>
        public JObject User(string email)
        {
            JObject user = Read("user.json");
            return string.Equals((string)user["email"], (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase) ? user : null;
        }

        /// <summary>A file's last change in UTC, in whole seconds: the dates the stand-in answers and compares.</summary>
        public static DateTime Date(string path)
        {
            DateTime date = File.GetLastWriteTimeUtc(path);
            return date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
        }
    }

    static class Program
    {
        /// <summary>Listens on the addresses of the program's settings (Backend.exe.config) and answers one request after the other.</summary>
        static void Main(string[] args)
        {
            var data = new Data(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            var settings = ConfigurationManager.AppSettings;
            var catalogue = new CatalogueServer(data, settings["BaseUrl"], settings["HubBaseUrl"] + "/" + settings["HubEnvironment"], settings["UsageTrackingUrl"], settings["TorberioBaseUrl"]);
            var torberio = new TorberioServer(data, settings["TorberioBaseUrl"], settings["TorberioAppToken"]);

            var listener = new HttpListener();
            foreach (var prefix in new[] { settings["BaseUrl"], settings["HubBaseUrl"], settings["UsageTrackingUrl"], settings["TorberioBaseUrl"] }
                .Select(url => new Uri(url).GetLeftPart(UriPartial.Authority) + "/").Distinct())
            {
                listener.Prefixes.Add(prefix);
                Console.WriteLine("listening on " + prefix);
            }
            listener.Start();
            Console.WriteLine("data: " + data.Folder + ", user: " + (string)data.Read("user.json")["email"]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                try
                {
                    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    JObject json = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
                    string url = request.Url.GetLeftPart(UriPartial.Path);
                    Answer answer = catalogue.Respond(request.HttpMethod, url, json)
                        ?? torberio.Respond(request.HttpMethod, url, request.QueryString, request.Headers["X-Gdl-AuthToken"], json)
                        ?? Answer.Empty(404);
                    Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3} ({4} bytes)", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, answer.Status, answer.Body.Length);
                    context.Response.StatusCode = answer.Status;
                    context.Response.ContentType = answer.ContentType;
                    context.Response.ContentLength64 = answer.Body.Length;
                    context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                    context.Response.Close();
                }
                catch (Exception exception)
                {
                    Console.WriteLine("{0:HH:mm:ss} {1} {2} failed: {3}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, exception.Message);
                    context.Response.Abort();
                }
            }
        }
    }
}
