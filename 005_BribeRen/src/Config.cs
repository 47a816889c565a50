/*
 * Supplies per-application settings as overridable properties: file and folder names, URL schemes
 * and function names, feature flags and limits, from which full paths are built. Paths stack:
 * UserFolderPath is CompanyName/AssemblyName under the local application data folder,
 * WebPagesFolderPath sits inside it, and the html and data folders sit inside web. UpdaterFilePath
 * lies beside the running executable instead. Subclasses must supply identity, version, backend
 * URLs, credentials and environment, and GetAppConfiguration serializes part of them to JSON.
 * Paths are rebuilt on every read, so overriding a name moves every path built from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BribeRen {
    public abstract class Config {
        /// <summary>
        /// The protected setter lets subclasses fix the value themselves; GetAppConfiguration sends
        /// its inverse as debugMode.
        /// </summary>
        public virtual bool IsProduction { get; protected set; }
        
        // URL to hub
        public abstract string HubBaseUrl { get; }

        // URLs to backend
        public abstract string BaseUrl { get; set; }
        public abstract string TorberioBaseUrl { get; set; }

        public virtual string VersionSemVer {
            get {
                var s = Version;
                return s.Substring(0, s.LastIndexOf('.'));
            }
        }

        public virtual string VersionToDisplayInUI {
            get {
                return "v" + VersionSemVer;
            }
        }
        
        /// <summary>
        /// Plain concatenation, so a BaseUrl ending in a slash yields a double slash before hilfe.
        /// </summary>
        public virtual string HelpUrl {
            get { return string.Format("{0}{1}", BaseUrl, "/hilfe"); }
        }

        public virtual string WebPagesFolderName {
            get { return "web"; }
        }

        public virtual string HtmlFolderName {
            get { return "html"; }
        }

        public virtual string HtmlExpertSystemFolderName {
            get { return "html_expert"; }
        }

        public virtual string HtmlBestellfixFolderName {
            get { return "html_bestellfix"; }
        }

        public virtual string DataBestellfixFolderName {
            get { return "data_bestellfix"; }
        }

        public virtual string DataExpertSystemFolderName {
            get { return "data_expert"; }
        }

        public virtual string CredentialsFileName {
            get { return "user.dat"; }
        }

        public virtual string DatabaseFileName {
            get { return "data.db"; }
        }

        public virtual string DatabaseStructureIdFileName {
            get { return "dbID.txt"; }
        }

        public virtual string TrackingEventQueueFileName {
            get { return "teq.tes"; }
        }

        public virtual string LogFileName {
            get { return "log.txt"; }
        }

        public virtual string UpdateFolderName {
            get { return "tempUpdateData"; }
        }

        public virtual string UpdaterFileName {
            get { return "Updater.exe"; }
        }

        public virtual string InfoHtmlFileName {
            get { return "info.html"; }
        }

        public virtual string AssetReferenceUrlScheme {
            get { return "eldavex://"; }
        }

        public virtual string ExpertRootUrlScheme {
            get { return "expertroot://"; }
        }

        public virtual string OpenExpertUrlFunction {
            get { return "openexpert"; }
        }

        public virtual string OpenBestellfixUrlFunction {
            get { return "openbestellfix"; }
        }
        public virtual string GoBestellfixUrlFunction {
            get { return "gobestellfix"; }
        }

        public virtual string PrinotorRootUrlFunction {
            get { return "gohome"; }
        }

        public virtual string GoExpertUrlFunction {
            get { return "goexpert"; }
        }

        public virtual string GoExpertRootUrlFunction {
            get { return "goexpertroot"; }
        }

        public virtual string DeletePhotoFunction {
            get { return "deletephoto"; }
        }

        public virtual string SaveSketchFunction {
            get { return "savesketch"; }
        }

        public virtual string OpenProducerHelpFunction {
            get { return "openproducerhelp"; }
        }

        public virtual string OpenDocumentFunction {
            get { return "opendocument"; }
        }

        public virtual string ProductPageFunction {
            get { return "productpage"; }
        }

        public virtual string OpenCameraFunction {
            get { return "opencamera"; }
        }
        public virtual string OpenMailFunction {
            get { return "openmail"; }
        }
        

        public virtual string AssetReferenceUrlDocumentAddition {
            get { return "document:"; }
        }

        public virtual string AssetReferenceUrlPattern {
            get { return AssetReferenceUrlScheme + AssetReferenceUrlDocumentAddition; }
        }

        public virtual string TrackingServiceAppName {
            get { return AssemblyName; }
        }

        /// <summary>
        /// Two nested folder levels; Path.Combine and the Windows file APIs accept the forward
        /// slash as a separator.
        /// </summary>
        public virtual string UserFolderName {
            get { return CompanyName + "/" + AssemblyName; }
        }

        public virtual bool ProducerContactButtonEnabled {
            get { return false; }
        }

        public virtual bool UserCanLogout {
            get { return true; }
        }

        public virtual bool LogoutYieldsDefaultUser {
            get { return false; }
        }

        public virtual bool ProgressDotsFilledColorIsSecondaryTextColor {
            get { return true; }
        }

        public virtual bool IgnoreSSLTrustFailure {
            get { return false; }
        }

        public virtual string BackendInterfaceVersion {
            get { return "v3"; }
        }

        public virtual int? NumberOfWrongPasswordsToWipeData {
            get { return null; }
        }

        // Attachments above this size get a warning: mail servers often refuse bigger mails.
        public virtual long AssetMailListAttachmentSizeThreshold {
            // 10 * 1024 * 1024 = 10,485,760 bytes; the text in
            // AssetMailListAttachmentSizeThresholdHuman is separate, so the two must change
            // together.
            get { return 10 * 1024 * 1024; }
        }

        public virtual string AssetMailListAttachmentSizeThresholdHuman {
            get { return "10 MB"; }
        }

        public virtual bool ClientUpdateEnabled {
            get { return true; }
        }

        public virtual TimeSpan MandatoryUpdateForceDelay {
            get { return TimeSpan.FromDays(3); }
        }

        /// <summary>
        /// Deletes every character outside ASCII letters and digits, then lowercases, so accented
        /// letters vanish instead of folding: "Tür-Griff 2" becomes "trgriff2". A null searchText
        /// makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public virtual string NormalizedSearchText(string searchText) {
            var result = Regex.Replace(searchText, "[^a-zA-Z0-9]", string.Empty).ToLower();
            return result;
        }
       
        public virtual string RunFolderPath {
            // Directory of the running process's main executable, taken from the process module
            // rather than the working directory; UpdaterFilePath is built from it.
            get { return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName); }
        }

        /// <summary>
        /// For example LocalApplicationData\CompanyName\AssemblyName; Path.Combine only joins
        /// strings, so nothing here creates the folder.
        /// </summary>
        public virtual string UserFolderPath {
            get {
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppDataPath, UserFolderName);
            }
        }

        public virtual string UpdaterFilePath {
            get { return Path.Combine(RunFolderPath, UpdaterFileName); }
        }

        public virtual string UpdateFolderPath {
            get { return Path.Combine(UserFolderPath, UpdateFolderName); }
        }

        public virtual string LogFilePath {
            get { return Path.Combine(UserFolderPath, LogFileName); }
        }

        public virtual string TrackingEventQueueFilePath {
            get { return Path.Combine(UserFolderPath, TrackingEventQueueFileName); }
        }

        public virtual string DatabaseStructureIdFilePath {
            get { return Path.Combine(UserFolderPath, DatabaseStructureIdFileName); }
        }

        public virtual string WebPagesFolderPath {
            get { return Path.Combine(UserFolderPath, WebPagesFolderName); }
        }

        /// <summary>
        /// Gives UserFolderPath/web/html; the expert and Bestellfix html and data folders sit
        /// beside it under web.
        /// </summary>
        public virtual string HtmlFolderPath {
            get { return Path.Combine(WebPagesFolderPath, HtmlFolderName); }
        }

        public virtual string HtmlExpertSystemFolderPath {
            get { return Path.Combine(WebPagesFolderPath, HtmlExpertSystemFolderName); }
        }

        public virtual string HtmlBestellfixFolderPath {
            get { return Path.Combine(WebPagesFolderPath, HtmlBestellfixFolderName); }
        }

        public virtual string DataBestellfixFolderPath {
            get { return Path.Combine(WebPagesFolderPath, DataBestellfixFolderName); }
        }

        public virtual string DataExpertSystemFolderPath {
            get { return Path.Combine(WebPagesFolderPath, DataExpertSystemFolderName); }
        }

        /// <summary>
        /// The folder name is written here rather than taken from a name property, so overriding a
        /// name property does not move it.
        /// </summary>
        public virtual string AssetMailAttachmentsFolderPath {
            get { return Path.Combine(UserFolderPath, "asset_mail_attachments"); }
        }

        public virtual string CredentialsFilePath {
            get { return Path.Combine(UserFolderPath, CredentialsFileName); }
        }
        
        public virtual string DatabaseFilePath {
            get { return Path.Combine(UserFolderPath, DatabaseFileName ); }
        }

        // abstract properties
        public abstract string AssemblyName { get; }
        public abstract string CompanyName { get; }
        public abstract string Version { get; }
        public abstract string TorberioAppToken { get; }
        public abstract string TorberioUser { get; }
        public abstract string TorberioPassword { get; }
        public abstract string HubEnvironment { get; }

        public abstract Dictionary<string, Dictionary<string, object>> agbFiles { get; }
        public abstract AppEnvironment CurrentAppEnvironment { get; }

        /// <summary>
        /// Builds five entries that are serialized into one JSON object. The environment is read
        /// through Shared.Config and written by member name, such as "Staging". debugMode is true
        /// whenever IsProduction is false.
        /// </summary>
        public virtual string GetAppConfiguration() {
            var appConfigDict = new Dictionary<string, object> {
                {"backendURL", TorberioBaseUrl},
                {"appToken", TorberioAppToken},
                {"user", TorberioUser},
                {"environment", Shared.Config.CurrentAppEnvironment.ToString()},
                {"debugMode", !IsProduction}
            };

            return Json.Serialize(appConfigDict);
        }

        public enum AppEnvironment {
            Production,
            Staging,
            Development,
            Internal
        }
    }
}
