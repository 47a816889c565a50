// Stand-in for the manufacturer's catalogue server with its hub and usage statistics, not the real one: answers from the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The client interface ({BaseUrl}/v3/clients/...), the update's files ({BaseUrl}/files/...), the hub and the usage statistics.
    /// The catalogue is catalogue.json; views/ and assets/ hold the pages and the documents at the paths their file_reference names,
    /// info/ the imprint, privacy note and terms of use, bootstrap/ the web template; expert/ holds the expert system's page (assets/)
    /// and data (data/), client/ the newest client's version (version.txt) and files (files/).
    /// </summary>
    class CatalogueServer
    {
        private static readonly string[] InfoFiles = { "imprint", "privacy_note", "terms_of_use" };

        /// <summary>The folders served zipped at files/{name}.zip.</summary>
        private static readonly Dictionary<string, string> Packages = new Dictionary<string, string>
        {
            { "views", "views" },
            { "assets", "assets" },
            { "bootstrap", "bootstrap" },
            { "expert_assets", Path.Combine("expert", "assets") },
            { "expert_data", Path.Combine("expert", "data") },
            { "client", Path.Combine("client", "files") }
        };

        private readonly Data data;
        private readonly string baseUrl;
        private readonly string clientsUrl;
        private readonly string hubUrl;
        private readonly string statisticsUrl;
        private readonly string torberioUrl;
        private readonly HashSet<string> expertJobs = new HashSet<string>();

        public CatalogueServer(Data data, string baseUrl, string hubUrl, string statisticsUrl, string torberioUrl)
        {
            this.data = data;
            this.baseUrl = baseUrl;
            this.clientsUrl = baseUrl + "/v3/clients";
            this.hubUrl = hubUrl;
            this.statisticsUrl = statisticsUrl;
            this.torberioUrl = torberioUrl;
        }

        /// <summary>The answer to a request for this server, or null if it is none of its requests.</summary>
        public Answer Respond(string method, string url, JObject request)
        {
            if (method == "GET" && url == hubUrl)
            {
                return Answer.Json(200, new { cms = baseUrl, idas = torberioUrl });
            }
            if (method == "POST" && url == statisticsUrl)
            {
                return Statistics(request);
            }
            if (method == "GET" && url.StartsWith(baseUrl + "/files/"))
            {
                return Download(url.Substring(baseUrl.Length + "/files/".Length));
            }
            if (method != "POST" || !url.StartsWith(clientsUrl + "/"))
            {
                return null;
            }
            string path = url.Substring(clientsUrl.Length + 1);
            switch (path)
            {
                case "login":
                    return Login(request);
                case "update":
                    return Update(request);
                case "update_successful":
                    return Answer.Json(200, new JObject());
                case "guid_sync":
                    return Answer.Json(200, new { guid_sync = data.Read("catalogue.json")["page"].Where(page => (string)page["type"] == "product" && !string.IsNullOrEmpty((string)page["guid"])) });
                case "expert":
                    return Expert(request);
                case "windows_client_update":
                    return ClientUpdate(request);
            }
            JObject asset = Asset(path.Split('/').Last());
            if (asset != null && path.StartsWith("assets/md5/"))
            {
                return Answer.Json(200, new { md5_checksum = Md5(AssetPath(asset)) });
            }
            if (asset != null && path.StartsWith("assets/"))
            {
                return Answer.File(File.ReadAllBytes(AssetPath(asset)), AssetPath(asset));
            }
            return null;
        }

        /// <summary>Checks e-mail and password; the user's producers to choose from until the request names one of them.</summary>
        private Answer Login(JObject request)
        {
            JObject user = data.User((string)request["username"]);
            if (user == null || (string)user["password"] != (string)request["password"])
            {
                return Answer.Json(200, new { success = false, error = new { id = "not_authorized", user_message = "E-Mail-Adresse oder Passwort ist falsch.", debug_message = "unknown e-mail address or wrong password" } });
            }
            JToken[] producers = user["producers"].ToArray();
            JToken producer = producers.FirstOrDefault(p => (string)p["guid"] == (string)request["producer_guid"] || (long)p["id"] == (long?)request["producer_id"])
                ?? (producers.Length == 1 ? producers[0] : null);
            if (producer == null)
            {
                return Answer.Json(200, new { success = true, producers = producers.Select(Producer), error = new { id = "multiple_producers", user_message = "Bitte wählen Sie einen Hersteller." } });
            }
            return Answer.Json(200, new { success = true, producers = new[] { Producer(producer) }, producer_guid = (string)producer["guid"], update_available = Newer(request, "last_update", CatalogueDate()) });
        }

        private static object Producer(JToken producer)
        {
            return new { id = (long)producer["id"], name = (string)producer["name"], email = (string)producer["email"] };
        }

        /// <summary>The whole catalogue with its files, remarks and web template if it changed after the client's last update, else nothing new.</summary>
        private Answer Update(JObject request)
        {
            DateTime date = CatalogueDate();
            var answer = new JObject { ["page"] = new JArray(), ["asset"] = new JArray(), ["deleted"] = new JArray(), ["update"] = date };
            if (Newer(request, "last_update", date))
            {
                JObject catalogue = data.Read("catalogue.json");
                foreach (JObject page in catalogue["page"])
                {
                    page["normalized_name"] = Normalized((string)page["title"]);
                }
                foreach (JObject asset in catalogue["asset"])
                {
                    asset["normalized_name"] = Normalized((string)asset["name"]);
                    asset["file_length"] = new FileInfo(AssetPath(asset)).Length;
                    asset["md5_checksum"] = Md5(AssetPath(asset));
                }
                answer["page"] = catalogue["page"];
                answer["asset"] = catalogue["asset"];
                answer["deleted"] = catalogue["deleted"];
                answer["remarks"] = catalogue["remarks"];
                if (Directory.Exists(data.PathOf("bootstrap")))
                {
                    answer["bootstrap"] = new JObject { ["version"] = NewestFile("bootstrap").ToString("yyyyMMddHHmmss"), ["public_file_url"] = baseUrl + "/files/bootstrap.zip", ["file_length"] = Zip("bootstrap").Length };
                }
                // the pages and the documents as zips (the program asks for use_zip), unpacked in the program's html folder
                var files = new JObject { ["views"] = "files/views.zip", ["views_length"] = Zip("views").Length, ["assets"] = "files/assets.zip", ["assets_length"] = Zip("assets").Length };
                foreach (string name in InfoFiles.Where(name => File.Exists(data.PathOf("info", name + ".html"))))
                {
                    files[name] = "files/" + name + ".html";
                }
                answer["files"] = files;
            }
            return Answer.Json(200, new { data = answer });
        }

        /// <summary>Whether the data changed after the request's date of this key (none: it did).</summary>
        private static bool Newer(JObject request, string key, DateTime date)
        {
            DateTime? lastUpdate = request.Value<DateTime?>(key);
            return lastUpdate == null || lastUpdate.Value.ToUniversalTime() < date;
        }

        /// <summary>A title or name as the program normalizes a search text: letters and digits of a to z, in lower case.</summary>
        private static string Normalized(string text)
        {
            return Regex.Replace(text ?? "", "[^a-zA-Z0-9]", string.Empty).ToLower();
        }

        /// <summary>The latest change of the catalogue and its files.</summary>
        private DateTime CatalogueDate()
        {
            return new[] { "views", "assets", "info", "bootstrap" }.Where(folder => Directory.Exists(data.PathOf(folder))).Select(NewestFile)
                .Concat(new[] { Data.Date(data.PathOf("catalogue.json")) }).Max();
        }

        /// <summary>The latest change of a file in the folder (the minimum date when it holds none).</summary>
        private DateTime NewestFile(string folder)
        {
            return Directory.GetFiles(data.PathOf(folder), "*", SearchOption.AllDirectories).Select(path => Data.Date(path)).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        /// <summary>
        /// The expert system from expert/: update_check tells whether it changed after the request's timestamp, update_generate
        /// queues a job, update_status answers a queued job with the page and data packages and their date.
        /// </summary>
        private Answer Expert(JObject request)
        {
            string operation = (string)request["operation"];
            DateTime? date = Directory.Exists(data.PathOf("expert")) ? NewestFile("expert") : (DateTime?)null;
            if (date == null || operation == "update_check" && !Newer(request, "timestamp", date.Value))
            {
                return Answer.Json(200, new { operation, status = "no_update_available" });
            }
            switch (operation)
            {
                case "update_check":
                    return Answer.Json(200, new { operation, status = "update_available" });
                case "update_generate":
                    string jobId = Guid.NewGuid().ToString("N");
                    expertJobs.Add(jobId);
                    return Answer.Json(200, new { operation, status = "queued", job_id = jobId, poll_interval = 1 });
                case "update_status":
                    string job = (string)request["job_id"];
                    if (job == null || !expertJobs.Contains(job))
                    {
                        return Answer.Json(200, new { operation, status = "job_not_found", job_id = job });
                    }
                    return Answer.Json(200, new
                    {
                        operation,
                        status = "ready",
                        job_id = job,
                        expert_assets = new { url = baseUrl + "/files/expert_assets.zip", size = Zip("expert_assets").Length },
                        expert_data = new { url = baseUrl + "/files/expert_data.zip", size = Zip("expert_data").Length },
                        timestamp = date.Value
                    });
            }
            return null;
        }

        /// <summary>The newer client's files, zipped, when client/version.txt names a newer version than the request's.</summary>
        private Answer ClientUpdate(JObject request)
        {
            string file = data.PathOf("client", "version.txt");
            Version version;
            bool newer = File.Exists(file) && Version.TryParse((string)request["windows_client_version"], out version)
                && Version.Parse(File.ReadAllLines(file).Last(line => line.Trim().Length > 0 && !line.StartsWith("#"))) > version;
            return newer
                ? Answer.Json(200, new { new_version_available = true, next_version_file = baseUrl + "/files/client.zip" })
                : Answer.Json(200, new { new_version_available = false });
        }

        /// <summary>A folder of Packages zipped, or an info file.</summary>
        private Answer Download(string name)
        {
            string package = Path.GetFileNameWithoutExtension(name);
            if (Path.GetExtension(name) == ".zip" && Packages.ContainsKey(package) && Directory.Exists(data.PathOf(Packages[package])))
            {
                return Answer.File(Zip(package), name);
            }
            string path = data.PathOf("info", name);
            return File.Exists(path) ? Answer.File(File.ReadAllBytes(path), path) : null;
        }

        /// <summary>The package's folder with its files zipped at their paths inside it.</summary>
        private byte[] Zip(string package)
        {
            string root = data.PathOf(Packages[package]);
            using (var zip = new ZipFile())
            using (var bytes = new MemoryStream())
            {
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    zip.AddFile(file, Path.GetDirectoryName(file.Substring(root.Length + 1)));
                }
                zip.Save(bytes);
                return bytes.ToArray();
            }
        }

        private JObject Asset(string id)
        {
            return data.Read("catalogue.json")["asset"].Cast<JObject>().FirstOrDefault(asset => (string)asset["id"] == id);
        }

        private string AssetPath(JObject asset)
        {
            return data.PathOf("assets", (string)asset["file_reference"]);
        }

        private static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Appends each event to usage.log beside the data folder and prints it.</summary>
        private Answer Statistics(JObject request)
        {
            string log = Path.Combine(Path.GetDirectoryName(data.Folder), "usage.log");
            foreach (JToken statistic in request["statistics"] ?? new JArray())
            {
                string line = string.Format("{0:o} {1} {2}", DateTime.UtcNow, (string)request["username"], statistic.ToString(Formatting.None));
                File.AppendAllText(log, line + Environment.NewLine);
                Console.WriteLine("usage: " + line);
            }
            return Answer.Json(200, new JObject());
        }
    }
}
