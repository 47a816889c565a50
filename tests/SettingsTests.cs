using System;
using System.Collections.Generic;
using BribeRen;
using BribeRen.Communication;
using BribeRen.Model;
using Xunit;

namespace Tests
{
    public class SettingsTests : ProgramWithBackend
    {
        [Fact]
        public void TheUpdateCheckAsksTheCatalogueTheExpertSystemAndBestellfixInTurn()
        {
            // SettingsWindow.HandleUpdateButton: UpdateAvailable and NoUpdateAvailable go on to the expert check, the first one updating anyway
            Func<Communicator.UpdateCheckResult> check = () => TestProgram.Wait<Communicator.UpdateCheckResult>(done => Communicator.CheckIfUpdateAvailable(done));
            backend.On("POST /v3/clients/login", 200, "{\"success\":true,\"update_available\":true}");
            Assert.Equal(Communicator.UpdateCheckResult.UpdateAvailable, check());
            backend.On("POST /v3/clients/login", 200, "{\"success\":true,\"update_available\":false}");
            Assert.Equal(Communicator.UpdateCheckResult.NoUpdateAvailable, check());

            // CheckExpertUpdate
            backend.On("POST /v3/clients/expert", 200, "{\"status\":\"update_available\"}");
            Assert.Equal(Communicator.ExpertUpdateResult.UpdateAvailable,
                TestProgram.Wait<Communicator.ExpertUpdateResult>(done => Communicator.ExpertCheckUpdate(done)));
            Assert.Contains("\"operation\": \"update_check\"", backend.Last("POST /v3/clients/expert").Body);

            // checkBestellfixUpdate: a module newer on the server than here is an update
            Database.SetLastUpdateBestellfix(new Dictionary<string, DateTime> { { "KatalogArtikel", new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc) } });
            Func<Communicator.BestellfixUpdateResult> bestellfixCheck = () => TestProgram.Wait<Communicator.BestellfixUpdateResult>(done =>
                Communicator.BestellfixCheckUpdate((result, response) => done(result)));
            backend.On("GET /UpdateInfo", 200, "{\"KatalogArtikel\":\"2024-02-01T00:00:00Z\",\"Farben\":null}");
            Assert.Equal(Communicator.BestellfixUpdateResult.NoUpdateAvailable, bestellfixCheck());
            backend.On("GET /UpdateInfo", 200, "{\"KatalogArtikel\":\"2024-04-01T00:00:00Z\"}");
            Assert.Equal(Communicator.BestellfixUpdateResult.UpdateAvailable, bestellfixCheck());
            Assert.True(Session.BestellfixUpdateAvailable);

            // offline the window shows the connection error
            Shared.Config.BaseUrl = "http://127.0.0.1:9";
            Assert.Equal(Communicator.UpdateCheckResult.ConnectionError, check());
        }

        [Fact]
        public void WithoutBestellfixDataTheWindowShowsNoDateEastOfUtcToo()
        {
            // SettingsWindow: GetLastUpdateBestellfix().ToLocalTime() == new DateTime(0, DateTimeKind.Utc) shows "no data"
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(new DateTime(0, DateTimeKind.Utc), Database.GetLastUpdateBestellfix().ToLocalTime());
                var articles = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
                Database.SetLastUpdateBestellfix(new Dictionary<string, DateTime> { { "KatalogArtikel", articles }, { "Farben", articles.AddDays(-1) } });
                Assert.Equal(new DateTime(2024, 3, 1, 13, 0, 0), Database.GetLastUpdateBestellfix().ToLocalTime());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
