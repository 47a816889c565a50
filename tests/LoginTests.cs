using System;
using System.Linq;
using BribeRen;
using BribeRen.Communication;
using BribeRen.Model;
using Xunit;

namespace Tests
{
    public class LoginTests : ProgramWithBackend
    {
        private Communicator.LoginResult Login(string loginResponse, string password = "secret")
        {
            backend.On("POST /v3/clients/login", 200, loginResponse);
            return TestProgram.Wait<Communicator.LoginResult>(done => Session.Login(" anna@example.com ", password, done));
        }

        [Fact]
        public void ARefusedLoginEndsNotAuthorizedAndLoggedOut()
        {
            var result = Login("{\"success\":false,\"error\":{\"id\":\"not_authorized\",\"user_message\":\"Falsches Passwort\"}}");

            Assert.Equal(Communicator.LoginResultStatus.NotAuthorized, result.loginResultStatus);
            Assert.Equal("Falsches Passwort", result.UserMessage());
            Assert.False(Session.LoggedIn);
            Assert.Equal(false, Database.GetGeneralNullableValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp));
            Assert.False(Session.SavedCredentialsExist);
            Assert.Contains("\"password\": \"secret\"", backend.Last("POST /v3/clients/login").Body);
        }

        [Fact]
        public void SeveralProducersLeadToTheChoiceOfProducer()
        {
            var result = Login("{\"success\":true,\"producers\":[{\"id\":1,\"name\":\"Eldavex\",\"email\":\"e@example.com\"},{\"id\":2,\"name\":\"Nordfenster\",\"email\":\"n@example.com\"}],\"error\":{\"id\":\"multiple_producers\"}}");

            Assert.Equal(Communicator.LoginResultStatus.MultipleProducers, result.loginResultStatus);
            Assert.Equal(new[] { "Eldavex", "Nordfenster" }, Session.ProducersForLogin.Select(p => p.Name));
            Assert.False(Session.LoggedIn);
        }

        [Fact]
        public void APendingWipeKeepsTheProducerAndSavesTheCredentials()
        {
            Database.SetGeneralValue(GeneralValue.Key.LastUpdate, DateTime.UtcNow);
            Database.SetCurrentProducer(new Producer { Id = 5, Name = "Eldavex", Email = "e@example.com" });

            var result = Login("{\"success\":true,\"wipe_mediathek\":true}");

            Assert.Equal(Communicator.LoginResultStatus.DataWipePending, result.loginResultStatus);
            Assert.Equal(5, Database.GetCurrentProducer().Id);
            Assert.True(Session.SavedCredentialsExist);
        }

        [Fact]
        public void SavedCredentialsReadBackAndLetTheKnownUserInOffline()
        {
            // an invalid app version saves the credentials so that the user can update the app
            Login("{\"success\":false,\"error\":{\"id\":\"invalid_app_version\"}}");
            string user, password, producerGuid, token;
            DateTime? expiry;
            Session.LoadCredentials(out user, out password, out producerGuid, out token, out expiry);
            Assert.Equal(new[] { "anna@example.com", "secret", "", null }, new[] { user, password, token, producerGuid });
            Assert.False(Session.CheckCredentialsLocally("anna@example.com", "secret", out producerGuid));

            Session.BestellfixToken = "bestellfix-token";
            Session.BestellfixTokenExpiryDate = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Login("{\"success\":true,\"producer_guid\":\"P-1\",\"error\":{\"id\":\"invalid_app_version\"}}");
            Session.LoadCredentials(out user, out password, out producerGuid, out token, out expiry);
            Assert.Equal(new[] { "anna@example.com", "secret", "bestellfix-token", "P-1" }, new[] { user, password, token, producerGuid });
            Assert.Equal(Session.BestellfixTokenExpiryDate, expiry);

            Assert.True(Session.CheckCredentialsLocally("anna@example.com", "secret", out producerGuid));
            Assert.Equal("P-1", producerGuid);
            Assert.False(Session.CheckCredentialsLocally("anna@example.com", "wrong", out producerGuid));
        }
    }
}
