/*
 * Keeps the app's process-wide login state in static properties and moves credentials between the
 * server, the local database and an encrypted credentials file. Login may first wipe local data
 * when a mandatory update has waited too long, then calls the server; its callback updates
 * LoggedIn, User, Password and ProducerGuid, persists them through SaveCredentials and only then
 * invokes the caller's callback. SaveCredentials and LoadCredentials share a fixed line layout of
 * encrypted values, which CheckCredentialsLocally and CheckPreviousUserPresent read to compare
 * against typed input. Wipe flags are consumed and cleared by resetUserData, and the device
 * identifier is generated once, stored and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Util;
using System.Security.Cryptography;
using BribeRen.Communication;
using BribeRen.UsageTracking;
using BribeRen.Model;

namespace BribeRen
{
    // Session
    public static class Session
    {
        /// <summary>
        /// Written to the credentials file as its third line by every SaveCredentials call and
        /// cleared on a full reset.
        /// </summary>
        public static string BestellfixToken { get; set; }
        /// <summary>
        /// A null value is saved as the binary form of the default DateTime, so after a reload it
        /// comes back as DateTime.MinValue rather than null.
        /// </summary>
        public static DateTime ? BestellfixTokenExpiryDate { get; set; }

        // Username and Password, which have been tried to log in with on app start.
        public static string User { get; set; }
        public static string Password { get; set; }

        // Updated guid for the user. It changed after a fresh download which is needed to use the blank sample files for filling the list.
        // The updated guid is saved in the credentials file on app close.
        public static string ProducerGuid { get; set; }
        /// <summary>
        /// Filled only when the server answers a login with MultipleProducers, so the caller can
        /// offer a choice among these producers.
        /// </summary>
        public static List<Producer> ProducersForLogin { get; set; }

        // Number of failed login attempts.
        public static int NumberOfWrongEnteredPasswords { get; set; }

        // True if Update process is required.
        public static bool UpdateAvailable { get; set; }
        public static bool ExpertUpdateAvailable { get; set; }
        public static bool BestellfixUpdateAvailable { get; set; }

        // True if mediathek or expert system should be wiped at next update check.
        public static bool wipeMediathek { get; set; }
        public static bool wipeExpert { get; set; }
        public static bool wipeBestellfix { get; set; }
        public static bool wipeBestellfixOrders { get; set; }

        /// <summary>
        /// Shared dictionary instance; the property below exposes it without a setter, so callers
        /// change its entries but never replace it, and a full reset clears it.
        /// </summary>
        private static Dictionary<string, DateTime> bestellfixLastUpdatesByModule = new Dictionary<string, DateTime>();

        public static Dictionary<string, DateTime> BestellfixLastUpdatesByModule {
            get { return bestellfixLastUpdatesByModule; }
        }

        /// <summary>
        /// True once a mandatory update has been pending longer than the configured delay; Login
        /// uses it to wipe all user data before talking to the server.
        /// </summary>
        public static bool MandatoryUpdateForceDelayExpired
        {
            get {
                DateTime ? mandatoryUpdateAvailableSince = Database.GetGeneralNullableValue <DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince);

                // Expired means the stored start time plus the delay lies before now: with a delay
                // of 24 hours and a start 30 hours ago, the sum is 6 hours in the past, so the
                // result is true.
                Func<DateTime, bool> isExpired = date =>
                    date.Add(Shared.Config.MandatoryUpdateForceDelay).CompareTo(DateTime.Now) < 0;

                // No stored start time means no mandatory update is pending, so the delay can
                // never be expired.
                return mandatoryUpdateAvailableSince == null ? false : isExpired(mandatoryUpdateAvailableSince.Value);
            }
        }

        // New remarks which haven't been sent yet.
        private static List<Remark> remarksNew = new List<Remark>();

        public static List<Remark> RemarksNew
        {
            get
            {
                return remarksNew;
            }
            set
            {
                remarksNew = value;
            }
        }

        // Changed existing remarks which haven't been sent yet.
        private static List<Remark> remarksChanged = new List<Remark>();

        public static List<Remark> RemarksChanged
        {
            get
            {
                return remarksChanged;
            }
            set
            {
                remarksChanged = value;
            }
        }

        /// <summary>
        /// Sum of pending new and changed remarks, each list counted through NullSafe with 0 as the
        /// fallback; for example, 2 new and 3 changed remarks give 5.
        /// </summary>
        public static int RemarksCount
        {
            get
            {
                return remarksNew.NullSafe<List<Remark>, int>(r => r.Count, 0) + remarksChanged.NullSafe<List<Remark>,int>(r => r.Count, 0);
            }
        }

        /// <summary>
        /// The argument 3 bounds how many databases the cache remembers as earlier hit locations
        /// for a search text.
        /// </summary>
        private static TextSearchResultCache<List<Entity> > searchCache = new TextSearchResultCache<List<Entity> >(3 /* Search in last 3 databases from where found before */);
        public static TextSearchResultCache<List<Entity> > SearchCache
        {
            get { return searchCache; }
            set { searchCache = value; }
        }

        // Action to be performed after mediathek download is complete (e.g. after login or retry).
        public static Action ActionToPerformAfterUpdateFilesDownload { get; set; }
        public static Action ActionToPerformAfterExpertFilesDownload { get; set; }
        public static Action ActionToPerformAfterBestellfixFilesDownload { get; set; }

        // Device identifier.
        // If it's empty, it will be generated and saved afterwards.
        private static string deviceId = null;
        /// <summary>
        /// Returns the encrypted form of the identifier, not the plain hash; the first read loads
        /// or creates it and later reads return the cached string without touching the database.
        /// </summary>
        public static string DeviceId {
            get {
                if (deviceId != null)
                {
                    return deviceId;
                }

                // An identifier saved on an earlier start is reused as is, so the value stays
                // stable across app restarts.
                string encryptedDeviceId = Database.GetGeneralReferenceValue <string>(GeneralValue.Key.DeviceId);
                if (encryptedDeviceId == null)
                {
                    Log.WriteLine ("generating device id...");

                    // generate device id on first app start
                    string fingerPrint = Device.GenerateFingerPrint();
                    // The device fingerprint is hashed with MD5 over its UTF-8 bytes, giving 16
                    // bytes.
                    byte[] hashedFingerprintBytes = MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes (fingerPrint));

                    StringBuilder hexadecimalHashedFingerprint = new StringBuilder();
                    // Each byte becomes two uppercase hex digits via the X2 format, so the 16 hash
                    // bytes turn into a 32-character string.
                    foreach (byte hashByte in hashedFingerprintBytes) {
                        hexadecimalHashedFingerprint.Append (hashByte.ToString ("X2"));
                    }

                    // The hex string is encrypted with the device id key before it is stored, and
                    // this encrypted text is what DeviceId returns.
                    encryptedDeviceId = Cryptography.Encrypt (hexadecimalHashedFingerprint.ToString (), Shared.Keys.DeviceIdEncryptionKey);

                    // save generated device id to database
                    Database.SetGeneralValue<string>(GeneralValue.Key.DeviceId, encryptedDeviceId);
                }

                deviceId = encryptedDeviceId;
                return encryptedDeviceId;
            }
        }

        // Returns true if Credentials file exists.
        public static bool SavedCredentialsExist
        {
            get
            {
                // Checks only that the file is present at the configured path; its contents are
                // validated later by LoadCredentials.
                return new FileInfo(Shared.Config.CredentialsFilePath).Exists;
            }
        }

        // Indicates if login was successful.
        public static bool LoggedIn { get; set; }

        /// <summary>
        /// Only a flag with no logic here; other code sets and reads it.
        /// </summary>
        public static bool BackgroundLoginRunning { get; set; }

        // Performs a login with given username and password. A response object for the login request will be sent anychronously to it's given delegate method.
        public static void Login(string user, string password, System.Action<Communicator.LoginResult> resultCallback)
        {
            // The trimmed name is what gets sent, kept in the session and saved, so surrounding
            // spaces never reach the server or the credentials file.
            user = user.Trim ();
            // This check runs before the request, so a wipe caused by an overdue mandatory update
            // happens even when the login then fails.
            if (MandatoryUpdateForceDelayExpired)
            {
                BribeRen.Model.Database.Clear();
                FileSystem.DeleteUserDataDirectoriesWithContent();

                UsageTracker.Provider.Track("Internal_Wipe_Data", new Dictionary<string, string>()
                {
                                {"reason", "pending_update"}
                });
            }

            // Everything below runs when the server answers; session and database state are
            // updated first, and resultCallback is called only at the end, so the caller sees the
            // new state.
            BribeRen.Communication.Communicator.Login (user, password, ProducerGuid, (BribeRen.Communication.Communicator.LoginResult result) => {
                BribeRen.Communication.Communicator.LoginResultStatus status = result.loginResultStatus;
                LoggedIn = status == BribeRen.Communication.Communicator.LoginResultStatus.Successful;
                
                List<BribeRen.Model.Producer> producers = result.producers;
                // On success the flag for a restored login is set, the first producer in the
                // result becomes current (or none if the list is null or empty), and the session
                // keeps the trimmed user, the password and the server's producer guid.
                if (LoggedIn) {
                    Database.SetGeneralValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp, true);

                    BribeRen.Model.Producer currentProducer = null;
                    if (producers != null && producers.Count > 0) {
                        currentProducer = producers [0];
                    }

                    Database.SetCurrentProducer (currentProducer);

                    Session.User = user;
                    Session.Password = password;
                    // Must be assigned before SaveCredentials, which reads the ProducerGuid
                    // property, so the new guid from the server is what gets written to the file.
                    Session.ProducerGuid = result.producerGuid;

                    // save credentials automatically after every login
                    SaveCredentials (user, password, ProducerGuid, BestellfixToken, BestellfixTokenExpiryDate);
                }
                else {

                    // save credentials automatically after login to organization by user not authorized
                    if (status == BribeRen.Communication.Communicator.LoginResultStatus.DataWipePending) {
                        // Credentials are saved here without updating User, Password or
                        // ProducerGuid in the session, so the file gets the given user and
                        // password with whatever guid the session already held.
                        Database.SetGeneralValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp, true);			
                        SaveCredentials (user, password, ProducerGuid, BestellfixToken, BestellfixTokenExpiryDate);
                    }

                    // also save credentials automatically after fail if app version is invalid in case the user wants to force app update
                    else if (status == BribeRen.Communication.Communicator.LoginResultStatus.InvalidAppVersion) {
                        // Although the login failed, the session and file keep these credentials,
                        // as for a successful login, but LoggedIn stays false.
                        Session.User = user;
                        Session.Password = password;
                        Session.ProducerGuid = result.producerGuid;

                        SaveCredentials (user, password, ProducerGuid, BestellfixToken, BestellfixTokenExpiryDate);
                    }
                    else if (status == BribeRen.Communication.Communicator.LoginResultStatus.NotAuthorized) {
                        Log.WriteLine ("not authorized");
                        // Logout clears the logged-in flag in the session and database; the saved
                        // credentials file is left as it is.
                        Logout ();

                        UsageTracker.Provider.Track ("Internal_Wipe_Data", new Dictionary<string, string>() {
								{"reason", "auth_err"}
						});
                    }
                    else if (status == BribeRen.Communication.Communicator.LoginResultStatus.InternalError) {
                        Log.WriteLine ("internal error");
                        // Internal errors and unknown statuses drop the current producer, while a
                        // connection error leaves all stored state untouched.
                        Database.DeleteCurrentProducer ();
                    }
                    else if (status == BribeRen.Communication.Communicator.LoginResultStatus.MultipleProducers) {
                        Log.WriteLine ("multiple producers");
                        ProducersForLogin = producers;
                    }
                    else if (status == BribeRen.Communication.Communicator.LoginResultStatus.ConnectionError) {
                        Log.WriteLine ("connection error");
                    
                    }
                    else {
                        Log.WriteLine ("unknown error");
                        Database.DeleteCurrentProducer ();
                    }
                }

                resultCallback (result);
            });
        }

        /// <summary>
        /// Marks the session as logged out and clears the persisted logged-in flag; credentials,
        /// user data and the in-memory User and Password are kept.
        /// </summary>
        public static void Logout()
        {
            UsageTracker.Provider.Track("Logout", null);

            Session.LoggedIn = false;
            Database.SetGeneralValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp, false);
        }

        // Reset everything in case of login with another user.
        public static void resetUserData(bool reset = false)
        {
            if (reset)
            {
                BribeRen.Model.Database.Clear();
                FileSystem.DeleteUserDataDirectoriesWithContent();
                RemoveSavedCredentials();
                Session.User = null;
                Session.Password = null;
                Session.ProducerGuid = null;
                Session.BestellfixToken = null;
                Session.BestellfixTokenExpiryDate = null;
                BestellfixLastUpdatesByModule.Clear ();
            } else
            {
                if (wipeMediathek)
                {
                    BribeRen.Model.Database.WipeMediathek();

                    // Delete trees folder.
                    FileSystem.DeleteDirectoryWithContents(Shared.Config.HtmlFolderPath);
                }
                if (wipeExpert)
                {
                    // Deleting the last expert update time together with the folder makes the next
                    // update check treat the expert data as never loaded.
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastExpertUpdate);
                    FileSystem.DeleteDirectoryWithContents(Shared.Config.DataExpertSystemFolderPath);
                }
                if (wipeBestellfix)
                {
                    // Besides the folder, the stored Bestellfix login and every per-area
                    // last-update time are deleted, so the next sync starts without saved
                    // timestamps; orders are kept unless wipeBestellfixOrders is also set.
                    FileSystem.DeleteDirectoryWithContents(Shared.Config.DataBestellfixFolderPath);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.BestellfixLogin);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateRequest);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateArticles);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateProductFamilies);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateProductGroups);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateVariants);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateUi);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateValueLists);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateColorShortNames);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateColors);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateSurfaces);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateColorGroups);
                    BribeRen.Model.Database.DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateScripts);
                }
                if (wipeBestellfixOrders) 
                {
                    BribeRen.Model.Database.WipeBestellfixOrders();
                }
            }

            wipeMediathek = false;
            wipeExpert = false;
            wipeBestellfix = false;
            wipeBestellfixOrders = false;
        }

        /// <summary>
        /// Sets the same session fields and persisted flag as a successful Login, but without a
        /// server call, without choosing a producer and without writing the credentials file.
        /// </summary>
        public static void setUserLoggedIn(string user, string password, string producerGuid)
        {
            Session.User = user;
            Session.Password = password;
            Session.ProducerGuid = producerGuid;
            Session.LoggedIn = true;
            Database.SetGeneralValue(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp, true);
        }

        /// <summary>
        /// Reads the default credentials file at CredentialsFileName rather than the per-user file
        /// at CredentialsFilePath, and returns its decrypted first line; returns null if the file
        /// is absent or has fewer than two lines.
        /// </summary>
        public static string DefaultUser()
        {
            string credentialsFilePath = Shared.Config.CredentialsFileName;

            FileInfo credentialsFile = new FileInfo(credentialsFilePath);
            if (credentialsFile.Exists)
            {
                string defaultUser = null;
                string[] data = File.ReadAllLines(credentialsFilePath);

                if (data.Length >= 2)
                {
                    defaultUser = Cryptography.Decrypt(data[0], Shared.Keys.CredentialsEncryptionKey);
                }
                return defaultUser;

            }

            return null;
        }

        public static bool LoggedInAsDefaultUser()
        {
            string defaultUser = Session.DefaultUser();

            // True only when logged in and the session user equals the default user exactly, with
            // case counting.
            return Session.LoggedIn && Session.User != null && defaultUser != null && Session.User == defaultUser;
        }

        /// <summary>
        /// Copies the default credentials file into the per-user location only when no per-user
        /// file exists yet, so credentials already saved there are never overwritten.
        /// </summary>
        public static void CopyDefaultCredentialsIfAvailableAndNeeded()
        {
            FileInfo defaultCredentialsFile = new FileInfo(Shared.Config.CredentialsFileName);

            if( defaultCredentialsFile.Exists )
            {
                FileInfo credentialsfile = new FileInfo(Shared.Config.CredentialsFilePath);
                if( !credentialsfile.Exists )
                {
                    // copy
                    string sourceFilePath = defaultCredentialsFile.FullName;
                    // The target directory is created first so File.Copy does not fail for a
                    // missing folder.
                    string destinationFilePath = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(credentialsfile.FullName);
                    File.Copy( sourceFilePath, destinationFilePath );
                }
            }
        }

        // Internal method to save username and password to file as multiple lines.
        private static void SaveCredentials(string user, string password, string producerGuid, string bestellfixToken, DateTime ? bestellfixTokenExpiryDate)
        {
            string encryptedUser = Cryptography.Encrypt (user, Shared.Keys.CredentialsEncryptionKey);
            string encryptedPassword = Cryptography.Encrypt (password, Shared.Keys.CredentialsEncryptionKey);
            string encryptedBestellfixToken = Cryptography.Encrypt (bestellfixToken, Shared.Keys.CredentialsEncryptionKey);

            // The expiry is stored as the Int64 from DateTime.ToBinary; a null expiry becomes the
            // default DateTime, whose binary form is 0.
            string binaryBestellfixTokenExpiryDate = bestellfixTokenExpiryDate.GetValueOrDefault().ToBinary().ToString();
            DateTime test = DateTime.FromBinary (Convert.ToInt64(binaryBestellfixTokenExpiryDate));
            string encryptedBestellfixTokenExpiryDate = Cryptography.Encrypt(binaryBestellfixTokenExpiryDate, Shared.Keys.CredentialsEncryptionKey);
            string encryptedProducerGuid = Cryptography.Encrypt (producerGuid, Shared.Keys.CredentialsEncryptionKey);

            var list = new List<string>() {encryptedUser, encryptedPassword, encryptedBestellfixToken, encryptedBestellfixTokenExpiryDate};
            // The guid goes on a fifth line only when its encrypted value is not null, and
            // LoadCredentials reads a fifth line only when present.
            if (encryptedProducerGuid != null)
            {
                list.Add (encryptedProducerGuid);
            }

            string credentialsFilePath = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.CredentialsFilePath);

            // WriteAllLines replaces any existing file, so every save rewrites all fields, not
            // just the changed one.
            File.WriteAllLines (credentialsFilePath, list);
        }

        /// <summary>
        /// Rewrites the file with an empty password while keeping user, guid and token, so
        /// CheckCredentialsLocally fails afterwards but DefaultUser and CheckPreviousUserPresent
        /// still see the user.
        /// </summary>
        public static void removeSavedPassword()
        {
            SaveCredentials(Session.User, "", Session.ProducerGuid , BestellfixToken, BestellfixTokenExpiryDate);
        }

        public static void LoadCredentials(out string user, out string password, out string producerGuid, out string bestellfixToken, out DateTime ? bestellfixTokenExpiryDate)
        {
            // All outputs start as null, so a missing file or one with fewer than four lines
            // yields only nulls.
            user = null;
            password = null;
            producerGuid = null;
            bestellfixToken = null;
            bestellfixTokenExpiryDate = null;

            if (!SavedCredentialsExist)
            {
                return;
            }

            string[] data = File.ReadAllLines(Shared.Config.CredentialsFilePath);
            // At least four lines are needed because the layout puts the required values on lines
            // one to four; with four or more, the expiry is always non-null.
            if (data.Length >= 4)
            {
                user = Cryptography.Decrypt (data [0], Shared.Keys.CredentialsEncryptionKey);
                password = Cryptography.Decrypt (data [1], Shared.Keys.CredentialsEncryptionKey);
                bestellfixToken = Cryptography.Decrypt (data [2], Shared.Keys.CredentialsEncryptionKey);

                var binaryBestellfixTokenExpiryDate = Cryptography.Decrypt(data[3], Shared.Keys.CredentialsEncryptionKey);
                long tempValue = Convert.ToInt64(binaryBestellfixTokenExpiryDate);
                // FromBinary reverses the ToBinary value written by SaveCredentials; a stored 0
                // loads as DateTime.MinValue.
                bestellfixTokenExpiryDate = DateTime.FromBinary(tempValue);

                if (data.Length >= 5)
                {
                    producerGuid = Cryptography.Decrypt (data [4], Shared.Keys.CredentialsEncryptionKey);
                }
            }
        }

        /// <summary>
        /// True only when user and password are non-empty, all four required saved values are
        /// present, and both strings equal the saved ones exactly; the saved producer guid is
        /// handed out even when the check fails after loading.
        /// </summary>
        public static bool CheckCredentialsLocally(string user, string password, out string producerGuid)
        {
            producerGuid = null;

            if ((user.IsNullOrEmpty()) || (password.IsNullOrEmpty()))
            {
                return false;
            }

            string savedUser;
            string savedPassword;
            string savedBestellfixToken;
            DateTime ? savedBestellfixTokenExpiryDate;
            LoadCredentials (out savedUser, out savedPassword, out producerGuid, out savedBestellfixToken, out savedBestellfixTokenExpiryDate);

            // A file without a saved token or expiry is rejected even when user and password would
            // match.
            if ((savedUser.IsNullOrEmpty()) || (savedPassword.IsNullOrEmpty()) || (savedBestellfixToken.IsNullOrEmpty()) || (savedBestellfixTokenExpiryDate == null))
            {
                return false;
            }

            return savedUser.Equals(user) && savedPassword.Equals(password);
        }

        /// <summary>
        /// True when a saved user exists and differs from the given one; the comparison counts
        /// case, so a saved user1 against User1 gives true. The password is only checked for being
        /// non-empty and is never compared.
        /// </summary>
        public static bool CheckPreviousUserPresent(string user, string password)
        {
            if ((user.IsNullOrEmpty()) || (password.IsNullOrEmpty()))
            {
                return false;
            }

            string savedUser;
            string savedPassword;
            string savedBestellfixToken;
            DateTime ? savedBestellfixTokenExpiryDate;
            string savedProducerGuid;
            LoadCredentials(out savedUser, out savedPassword, out savedProducerGuid, out savedBestellfixToken, out savedBestellfixTokenExpiryDate);

            if (savedUser.IsNullOrEmpty())
            {
                return false;
            }

            return !(savedUser.Equals(user));
        }

        // Deletes credentials file.
        public static void RemoveSavedCredentials()
        {
            // File.Delete throws no exception when the file is absent, so calling this without
            // saved credentials is harmless.
            File.Delete (Shared.Config.CredentialsFilePath);
        }


        /// <summary>
        /// User data counts as present once a last update time has been stored in the database.
        /// </summary>
        public static bool HasUserData()
        {
            bool updated = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate).HasValue;
            return updated ;
        }

        /// <summary>
        /// Builds the localized titles of modules with pending updates in a fixed order (mediathek,
        /// expert, Bestellfix), one per line with CRLF separators; with no updates it returns an
        /// empty string.
        /// </summary>
        internal static string GetModulesWithUpdateAvailable()
        {
            List<string> modules = new List<string>();

            if (BribeRen.Session.UpdateAvailable)
            {
                modules.Add(StringLocalization.Localized("MediathekTitle"));
            }
            if (BribeRen.Session.ExpertUpdateAvailable)
            {
                modules.Add(StringLocalization.Localized("ExpertTitle"));
            }
            if (BribeRen.Session.BestellfixUpdateAvailable)
            {
                modules.Add(StringLocalization.Localized("BestellfixTitle"));
            }

            return string.Join("\r\n", modules);
        }

        /// <summary>
        /// Two global flags with no logic here; other code reads and sets them.
        /// </summary>
        public static class ContentStack
        {
            public static bool expertActive = false;
            public static bool bestellfixActive = false;
        }
    }
}
