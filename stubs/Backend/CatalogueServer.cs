// Stand-in for the manufacturer's catalogue server with its hub and usage statistics, not the real one: answers from the data folder.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The client interface ({BaseUrl}/v3/clients/...), the update's files ({BaseUrl}/files/...), the hub and the usage statistics.
    /// The catalogue is catalogue.json; views/ and assets/ hold the pages and the documents at the paths their file_reference names,
    /// info/ the imprint, privacy note and terms of use.
    /// </summary>
    class CatalogueServer
    {
        private static readonly string[] InfoFiles = { "imprint", "privacy_note", "terms_of_use" };

        private readonly Data data;
        private readonly string baseUrl;
        private readonly string clientsUrl;
        private readonly string hubUrl;
        private readonly string statisticsUrl;
        private readonly string torberioUrl;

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
                    // the data holds no expert package
                    return Answer.Json(200, new { operation = (string)request["operation"], status = "no_update_available" });
                case "windows_client_update":
                    // the data holds no newer client
                    return Answer.Json(200, new { new_version_available = false });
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
            return Answer.Json(200, new { success = true, producers = new[] { Producer(producer) }, producer_guid = (string)producer["guid"], update_available = Newer(request, CatalogueDate()) });
        }

        private static object Producer(JToken producer)
        {
            return new { id = (long)producer["id"], name = (string)producer["name"], email = (string)producer["email"] };
        }

        /// <summary>The whole catalogue with its files if it changed after the client's last update, else nothing new.</summary>
        private Answer Update(JObject request)
        {
            DateTime date = CatalogueDate();
            var answer = new JObject { ["page"] = new JArray(), ["asset"] = new JArray(), ["deleted"] = new JArray(), ["update"] = date };
            if (Newer(request, date))
            {
                JObject catalogue = data.Read("catalogue.json");
                foreach (JObject asset in catalogue["asset"])
                {
                    asset["file_length"] = new FileInfo(AssetPath(asset)).Length;
                    asset["md5_checksum"] = Md5(AssetPath(asset));
                }
                answer["page"] = catalogue["page"];
                answer["asset"] = catalogue["asset"];
                answer["deleted"] = catalogue["deleted"];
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

        /// <summary>Whether the catalogue changed after the request's last_update (none: it did).</summary>
        private static bool Newer(JObject request, DateTime catalogueDate)
        {
            DateTime? lastUpdate = request.Value<DateTime?>("last_update");
            return lastUpdate == null || lastUpdate.Value.ToUniversalTime() < catalogueDate;
        }

        /// <summary>The latest change of the catalogue and its files.</summary>
        private DateTime CatalogueDate()
        {
            return new[] { "views", "assets", "info" }.SelectMany(folder => Directory.GetFiles(data.PathOf(folder), "*", SearchOption.AllDirectories))
                .Concat(new[] { data.PathOf("catalogue.json") }).Max(path => Data.Date(path));
        }

        /// <summary>The views or assets zip, or an info file.</summary>
        private Answer Download(string name)
        {
            if (name == "views.zip" || name == "assets.zip")
            {
                return Answer.File(Zip(Path.GetFileNameWithoutExtension(name)), name);
            }
            string path = data.PathOf("info", name);
            return File.Exists(path) ? Answer.File(File.ReadAllBytes(path), path) : null;
        }

        /// <summary>The folder's files zipped at their paths inside it.</summary>
        private byte[] Zip(string folder)
        {
            string root = data.PathOf(folder);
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
