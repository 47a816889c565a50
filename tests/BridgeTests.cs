using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Awesomium.Core;
using BribeRen;
using BribeRen.Communication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The pages' bridges: the Order view's "Client" and the Expert view's "ExpertSystem", called as a page calls them.
    /// </summary>
    public class BridgeTests : ProgramWithBackend
    {
        /// <summary>Creates the view as the main window does, loads a page and returns the object the view bound for it.</summary>
        private static JSObject PageObject(BribeRen.UI.WebView type, string name)
        {
            // The program's views live on the WPF thread, whose context WinForms keeps; here the control would install WinForms' own, which nothing pumps.
            var context = SynchronizationContext.Current;
            var view = Shared.UIControls.createWebView(type, new WebPreferences());
            SynchronizationContext.SetSynchronizationContext(context);
            view.Source = new Uri("about:blank");
            return view.CreateGlobalJavascriptObject(name);
        }

        /// <summary>Calls the bridge as the page does and returns the callback script the view runs afterwards.</summary>
        private static string Callback(Func<JSValue> call)
        {
            var script = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(script);
            try
            {
                Assert.Equal("true", call().ToString());
                for (int i = 0; i < 3000 && !script.ToString().EndsWith("\n"); i++)
                    Thread.Sleep(10);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return script.ToString().Trim();
        }

        /// <summary>The program's log so far.</summary>
        private static string Log()
        {
            using (var log = new FileStream(Shared.Config.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(log).ReadToEnd();
        }

        private static string Order(string guid, string changed)
        {
            return "{\"VorgangGuid\":\"" + guid + "\",\"AenderungsDatum\":\"" + changed + "\",\"Kunde\":\"Kunde " + guid + "\"}";
        }

        [Fact]
        public void OrdersThePageStoresComeBackSortedByChangeDate()
        {
            var client = PageObject(BribeRen.UI.WebView.Order, "Client");
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("true", client.Invoke("insertOrderListData", Order("A", "2024-02-01T08:00:00Z")).ToString());
                Assert.Equal("true", client.Invoke("insertOrderListData", Order("B", "2023-10-15T08:00:00Z")).ToString());
                Assert.Equal("false", client.Invoke("insertOrderListData", Order("B", "2024-04-01T08:00:00Z")).ToString());
                Assert.Equal("false", client.Invoke("updateOrderListData", Order("C", "2024-03-01T08:00:00Z")).ToString());

                var orders = JObject.Parse(client.Invoke("getOrderListData").ToString());
                Assert.Equal(new[] { "Kunde B", "Kunde A" }, orders["processes_sorted"].Select(order => (string)order["Kunde"]));
                Assert.Equal(new[] { "A", "B" }, ((JObject)orders["processes"]).Properties().Select(order => order.Name).OrderBy(name => name));

                Assert.Equal("true", client.Invoke("deleteOrderListData", "{\"VorgangGuid\":\"A\"}").ToString());
                orders = JObject.Parse(client.Invoke("getOrderListData").ToString());
                Assert.Equal(new[] { "Kunde B" }, orders["processes_sorted"].Select(order => (string)order["Kunde"]));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheSyncDateGoesWithTheLoginAndTheSignedInUserReadsBack()
        {
            var client = PageObject(BribeRen.UI.WebView.Order, "Client");

            Assert.Equal("true", client.Invoke("setLastFullSyncDate", "2024-03-01T12:00:00.000Z").ToString());
            Assert.Equal("2024-03-01T12:00:00.0000000Z", client.Invoke("getLastFullSyncDate").ToString());

            backend.On("POST /v3/clients/login", 200, "{\"success\":false,\"error\":{\"id\":\"not_authorized\"}}");
            TestProgram.Wait<Communicator.LoginResult>(done => Session.Login("anna@example.com", "secret", done));
            var modules = JObject.Parse(backend.Last("POST /v3/clients/login").Body)["modules"];
            var orders = modules.Single(module => (string)module["identifier"] == "bestellfix_orders");
            Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc), ((DateTime)orders["last_requested"]).ToUniversalTime());

            // the Bestellfix sign-in of a login, as afterSuccessfulLogin hands it on (on the WPF thread)
            var signIn = "{\"Token\":\"token-1\",\"Expires\":\"2030-01-01T00:00:00Z\",\"VipNummer\":\"V-42\"}";
            backend.On("POST /Login/Authenticate", 200, signIn);
            var answer = TestProgram.Wait<Tuple<Dictionary<string, object>, string>>(done =>
                Communicator.BestellfixLogin((result, response, body) => done(Tuple.Create(response, body)), "anna@example.com", "secret"));
            Communicator.processBestellfixLoginResult(answer.Item2, answer.Item1);
            Assert.Equal(signIn, client.Invoke("getAuthenticateUser").ToString());
            Assert.Equal("V-42", client.Invoke("getVipNumber").ToString());
            Assert.Equal("token-1", Session.BestellfixToken);
            Assert.DoesNotContain("token-1", Log());
        }

        [Fact]
        public void ServerRequestsCarryTheTokenAndAnswerThePagesCallback()
        {
            var client = PageObject(BribeRen.UI.WebView.Order, "Client");
            Assert.Equal("false", client.Invoke("syncProcesses", backend.Url + "/Vorgang", "onSync").ToString());

            Session.BestellfixToken = "token-1";
            backend.On("GET /Vorgang", 200, "[{\"VorgangGuid\":\"A\"}]");
            Assert.Equal("onSync(true,200,[{\"VorgangGuid\":\"A\"}]);", Callback(() => client.Invoke("syncProcesses", backend.Url + "/Vorgang", "onSync")));
            Assert.Equal("token-1", backend.Last("GET /Vorgang").Headers["X-Gdl-AuthToken"]);
            backend.On("GET /Vorgang", 200, "");
            Assert.Equal("onSync(true,200,null);", Callback(() => client.Invoke("syncProcesses", backend.Url + "/Vorgang", "onSync")));

            // nothing listens on port 9 (the test settings' hub)
            Assert.Equal("onCancel(false,\"null\");", Callback(() => client.Invoke("orderCancel", "http://127.0.0.1:9/Vorgang/Storno", "onCancel")));
            Assert.DoesNotContain("token-1", Log());

            // the page's external links open in the browser: no local program
            Assert.Equal("false", client.Invoke("openExternalBrowser", "/bin/true").ToString());
        }

        [Fact]
        public void TheExpertPageGetsThePlainTextsForTheSignedInUsersCiphertexts()
        {
            Session.User = " Bo@Ex.de";
            var expertSystem = PageObject(BribeRen.UI.WebView.Expert, "ExpertSystem");

            // key: SHA-256 of the brand's shared key and the trimmed lower-case e-mail; IV: the e-mail repeated, first 16 bytes
            string email = "bo@ex.de";
            string sharedKey = ((Prinotor.Expertensystem.Keys)Shared.Keys).ExpertensystemSharedSecretKey;
            Func<string, string> encrypt = plain =>
            {
                using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                using (var sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(sharedKey + email));
                    aes.IV = Encoding.UTF8.GetBytes(email + email).Take(16).ToArray();
                    var bytes = Encoding.UTF8.GetBytes(plain);
                    return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
                }
            };
            string first = encrypt("Fensterbänke 12%"), second = encrypt("Rollladen");

            var plain = Json.Deserialize<Dictionary<string, string>>(
                expertSystem.Invoke("decryptDataArray", Json.Serialize(new[] { first, second, first })).ToString());

            Assert.Equal(new Dictionary<string, string> { { first, "Fensterbänke 12%" }, { second, "Rollladen" } }, plain);
        }
    }
}
