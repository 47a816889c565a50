using System;
using System.Reflection;
using BribeRen;
using BribeRen.Communication;
using Prinotor.Bestellfix;
using Xunit;

namespace Tests
{
    public class AccountTests : ProgramWithBackend
    {
        private Communicator.PasswordResetResult ResetPassword(string user)
        {
            return TestProgram.Wait<Communicator.PasswordResetResult>(done => Communicator.ResetPassword(user, done));
        }

        private Tuple<Communicator.DataBackupResult, string> BackupData(string user)
        {
            return TestProgram.Wait<Tuple<Communicator.DataBackupResult, string>>(done => Communicator.BackupData(user, (result, status) => done(Tuple.Create(result, status))));
        }

        private Communicator.AGBConfirmationResult ConfirmAGB(string agb)
        {
            return TestProgram.Wait<Communicator.AGBConfirmationResult>(done => Communicator.ConfirmAGB(agb, (confirmed, result, response) => done(result)));
        }

        [Fact]
        public void APasswordResetIsSentForAKnownUserAndReportsAnUnknownOne()
        {
            backend.On("GET /PasswortReset?email=anna%40example.com", 200, "");
            backend.On("GET /PasswortReset?email=otto%40example.com", 404, "");

            Assert.Equal(Communicator.PasswordResetResult.Successful, ResetPassword("anna@example.com"));
            Assert.Equal(Communicator.PasswordResetResult.UserNotFound, ResetPassword("otto@example.com"));
        }

        [Fact]
        public void ABackupIsAcceptedOrRefusedWithTheServersStatusText()
        {
            backend.On("POST /Backup?email=anna%40example.com", 202, "{\"status\":\"Die Sicherung wurde angefordert.\"}");
            backend.On("POST /Backup?email=otto%40example.com", 404, "{\"status\":\"Benutzer unbekannt\"}");
            backend.On("POST /Backup?email=eva%40example.com", 403, "{\"status\":\"Eine Sicherung läuft bereits.\"}");

            Assert.Equal(Tuple.Create(Communicator.DataBackupResult.Successful, "Die Sicherung wurde angefordert."), BackupData("anna@example.com"));
            Assert.Equal(Tuple.Create(Communicator.DataBackupResult.UserNotFound, "Benutzer unbekannt"), BackupData("otto@example.com"));
            Assert.Equal(Tuple.Create(Communicator.DataBackupResult.AlreadyInProgress, "Eine Sicherung läuft bereits."), BackupData("eva@example.com"));

            // the Bestellfix web app asks through its bridge (BestellfixWebview's "requestDataBackup") and gets the status text
            var requestDataBackup = typeof(BestellfixNativeCommunicator).GetMethod("requestDataBackup", BindingFlags.Static | BindingFlags.NonPublic);
            var fromWebApp = TestProgram.Wait<Tuple<BestellfixNativeRequestResult, string>>(done => requestDataBackup.Invoke(null, new object[] {
                "eva@example.com", (Action<BestellfixNativeRequestResult, string>)((result, message) => done(Tuple.Create(result, message))) }));
            Assert.Equal(Tuple.Create(BestellfixNativeRequestResult.NotFound, "Eine Sicherung läuft bereits."), fromWebApp);
        }

        [Fact]
        public void ConfirmedTermsAreNotAskedForAgainUntilANewVersion()
        {
            Assert.Equal(new[] { AGBManager.PrinotorAGB, AGBManager.TorberioAGB }, AGBManager.GetAGBToConfirm());

            // an expired token: AGBWindow has the user sign in again and retries
            backend.On("POST /ZustimmungsInfo", 401, "");
            Assert.Equal(Communicator.AGBConfirmationResult.NotAuthorized, ConfirmAGB(AGBManager.PrinotorAGB));

            backend.On("POST /ZustimmungsInfo", 200, "{}");
            Session.BestellfixToken = "bestellfix-token";

            // what AGBWindow does for each of the terms on accept: confirm them with the server, then record the version
            var confirmAGB = typeof(AGBManager).GetMethod("confirmAGB", BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var agb in AGBManager.GetAGBToConfirm())
            {
                Assert.Equal(Communicator.AGBConfirmationResult.Successful, ConfirmAGB(agb));
                var request = backend.Last("POST /ZustimmungsInfo");
                Assert.Contains("\"Dokument\": \"conditions_" + agb + "\"", request.Body);
                Assert.Contains("\"Version\": \"1.0\"", request.Body);
                Assert.Equal("bestellfix-token", request.Headers["X-Gdl-AuthToken"]);
                confirmAGB.Invoke(null, new object[] { agb });
            }
            Assert.Empty(AGBManager.GetAGBToConfirm());

            // a new version of the terms (the brand's entry AGBManager reads)
            AGBManager.GetAGBDetails(AGBManager.PrinotorAGB)[AGBManager.AGBVersion] = "1.1";
            var askedAgain = AGBManager.GetAGBToConfirm();
            AGBManager.GetAGBDetails(AGBManager.PrinotorAGB)[AGBManager.AGBVersion] = "1.0";
            Assert.Equal(new[] { AGBManager.PrinotorAGB }, askedAgain);
        }
    }
}
