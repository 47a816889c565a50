// Stand-in for the manufacturer's Torberio/IDAS server (Bestellfix sign-in and data, terms, password reset, backup), not the real one.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// The Torberio requests ({TorberioBaseUrl}...). The sign-in issues a token; UpdateInfo, Settings, StaticFile, the modules and
    /// the terms confirmation need it. bestellfix/settings.json is the Bestellfix settings, bestellfix/static/ holds the static files,
    /// bestellfix/modules/ the modules' data, one file {module}.json each.
    /// </summary>
    class TorberioServer
    {
        private static readonly string[] Modules = { "ProduktFamilien", "ProduktGruppen", "KatalogArtikel", "Varianten", "UI", "WerteListen", "Farben", "FarbKuerzel", "Oberflaechen", "Scripts", "FarbGruppen" };

        /// <summary>The module each path serves; one ProduktGruppe request brings the product families, variants and UI too.</summary>
        private static readonly Dictionary<string, string> ModulePaths = new Dictionary<string, string>
        {
            { "Artikel", "KatalogArtikel" },
            { "WerteListe", "WerteListen" },
            { "ProduktGruppe", "ProduktGruppen" },
            { "Farben", "Farben" },
            { "FarbKuerzel", "FarbKuerzel" },
            { "Oberflaeche", "Oberflaechen" },
            { "FarbGruppen", "FarbGruppen" }
        };

        private readonly Data data;
        private readonly string baseUrl;
        private readonly string appToken;
        private readonly HashSet<string> tokens = new HashSet<string>();

        public TorberioServer(Data data, string baseUrl, string appToken)
        {
            this.data = data;
            this.baseUrl = baseUrl;
            this.appToken = appToken;
        }

        /// <summary>The answer to a request for this server, or null if it is none of its requests.</summary>
        public Answer Respond(string method, string url, NameValueCollection query, string token, JObject request)
        {
            if (!url.StartsWith(baseUrl))
            {
                return null;
            }
            string name = url.Substring(baseUrl.Length);
            string path = method + " " + name;
            switch (path)
            {
                case "POST Login/Authenticate":
                    return Authenticate(request);
                case "GET PasswortReset":
                    return Answer.Empty(data.User(query["email"]) != null ? 200 : 404);
                case "POST Backup":
                    return data.User(query["email"]) != null
                        ? Answer.Json(202, new { status = "Die Sicherung der Daten von " + query["email"] + " wurde angefordert." })
                        : Answer.Json(404, new { status = "Kein Benutzer mit der E-Mail-Adresse " + query["email"] + "." });
                case "GET UpdateInfo":
                case "GET Settings":
                case "GET StaticFile":
                case "POST ZustimmungsInfo":
                    break;
                default:
                    if (method != "GET" || !ModulePaths.ContainsKey(name))
                    {
                        return null;
                    }
                    break;
            }
            if (token == null || !tokens.Contains(token))
            {
                return Answer.Empty(401);
            }
            switch (path)
            {
                case "GET UpdateInfo":
                    return UpdateInfo();
                case "GET Settings":
                    return Answer.Json(200, data.Read(Path.Combine("bestellfix", "settings.json")));
                case "GET StaticFile":
                    return StaticFile(query["name"], query["lastUpdate"]);
                case "POST ZustimmungsInfo":
                    Console.WriteLine("terms confirmed: {0} {1} {2}", request["Dokument"], request["Version"], request["Zeitstempel"]);
                    return Answer.Json(200, request);
                default:
                    string file = ModuleFile(ModulePaths[name]);
                    return File.Exists(file) ? Answer.File(File.ReadAllBytes(file), file) : null;
            }
        }

        /// <summary>A token for the user's e-mail, password and the app's token.</summary>
        private Answer Authenticate(JObject request)
        {
            JObject user = data.User((string)request["Email"]);
            if (user == null || (string)user["password"] != (string)request["Password"] || (string)request["AppToken"] != appToken)
            {
                return Answer.Empty(401);
            }
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return Answer.Json(200, new { Token = token, Expires = DateTime.UtcNow.AddDays(1) });
        }

        /// <summary>Each module's latest change: its file's, the static files' for Scripts, the minimum date for a module without data.</summary>
        private Answer UpdateInfo()
        {
            DateTime none = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
            var info = new JObject();
            foreach (string module in Modules)
            {
                info[module] = File.Exists(ModuleFile(module)) ? Data.Date(ModuleFile(module)) : none;
            }
            info["Scripts"] = StaticFiles().Select(path => Data.Date(path)).DefaultIfEmpty(none).Max();
            return Answer.Json(200, info);
        }

        /// <summary>The module's file; the product families, variants and UI are in the product groups' file.</summary>
        private string ModuleFile(string module)
        {
            bool inProductGroups = module == "ProduktFamilien" || module == "Varianten" || module == "UI";
            return data.PathOf("bestellfix", "modules", (inProductGroups ? "ProduktGruppen" : module) + ".json");
        }

        /// <summary>The named static file, or the list of those changed after lastUpdate (all without it).</summary>
        private Answer StaticFile(string name, string lastUpdate)
        {
            if (name != null)
            {
                string file = StaticFiles().FirstOrDefault(path => FileName(path) == name);
                return file == null ? null : Answer.File(File.ReadAllBytes(file), file);
            }
            DateTime after = lastUpdate == null ? DateTime.MinValue : DateTime.Parse(lastUpdate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
            return Answer.Json(200, StaticFiles().Where(path => Data.Date(path) > after).Select(path => new
            {
                FileName = FileName(path),
                FileSize = new FileInfo(path).Length,
                Modified = Data.Date(path),
                Created = Data.Date(path),
                GueltigBis = (DateTime?)null
            }));
        }

        private string[] StaticFiles()
        {
            return Directory.GetFiles(data.PathOf("bestellfix", "static"), "*", SearchOption.AllDirectories);
        }

        /// <summary>The static file's name: its path inside bestellfix/static, with "/".</summary>
        private string FileName(string path)
        {
            return path.Substring(data.PathOf("bestellfix", "static").Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        }
    }
}
