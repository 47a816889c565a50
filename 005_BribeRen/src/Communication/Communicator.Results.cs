/*
 * Gathers the status enums that Communicator operations report, the key strings used to read and
 * write backend JSON, and a helper that streams a WebRequest's response into a local file.
 * DownloadFile runs its work on a BackgroundWorker. After a pause it fetches the response, copies
 * it in 8 KB chunks and turns the bytes read into progress percentages. When it finishes it maps
 * the outcome to WebExtensions.FileDownloadResult for the caller's callback. The worker passes its
 * outcome through the DoWork Result slot, which holds true on success or the caught exception.
 * HttpStatusCode reads a numeric status from any WebResponse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using BribeRen.Model;
using System.IO;
using Ionic.Zip;
using Requestor=System.Collections.Generic.KeyValuePair<System.Net.HttpWebRequest, System.Threading.ManualResetEvent>;
using System.Threading;
using System.Net;
using Util;

namespace BribeRen.Communication {
    public static partial class Communicator {
        /// <summary>
        /// UnknownError is the first member, so it has value 0 and is what a default or unassigned
        /// LoginResultStatus reads as; the other enums here follow the same layout, except
        /// AGBConfirmationResult.
        /// </summary>
        public enum LoginResultStatus {
            UnknownError,
            Successful,
            NotAuthorized,
            MultipleProducers,
            InvalidAppVersion,
            ConnectionError,
            InternalError,
            DataWipePending,
        }
        
        public enum ClientUpdateCheckResult {
            UnknownError,
            UpdateAvailable,
            NoUpdateAvailable,
            NotAuthorized,
            ConnectionError,
            InternalError,
            ServerError,
            NoUpdateSupported,
        }

        public enum UpdateCheckResult {
            UnknownError,
            UpdateAvailable,
            NoUpdateAvailable,
            InvalidAppVersion,
            NotAuthorized,
            ConnectionError,
            InternalError,
            DataWipePending,
        }
        
        public enum DataBackupResult {
            UnknownError,
            Successful,
            UserNotFound,
            AlreadyInProgress,
            ConnectionError,
            InternalError,
        }

        public enum UpdateSuccessfulAcknowledgementResult {
            UnknownError,
            Successful,
            NotAuthorized,
            ConnectionError,
            InternalError,
        }

        public enum MD5ChecksumResult {
            UnknownError,
            Successful,
            ConnectionError,
            InternalError,
            NotAcceptable,
        }
        
        public enum FileDownloadResult {
            UnknownError,
            Successful,
            Canceled,
            ConnectionError,
            InternalError,
        }

        public enum UpdateResult {
            UnknownError,
            Successful,
            Canceled,
            NotAuthorized,
            ConnectionError,
            InternalError,
            McContentUpdateRequired,
        }
        
        public enum PasswordResetResult {
            UnknownError,
            Successful,
            UserNotFound,
            ConnectionError,
            InternalError,
        }

        public enum HubResultStatus {
            UnknownError,
            Successful,
            ConnectionError,
            InternalError,
        }

        public enum ExpertUpdateResult {
            UnknownError,
            UpdateAvailable,
            NoUpdateAvailable,
            Queued,
            Ready,
            JobNotFound,
            ConnectionError,
            InternalError,
            StatusError
        }

        public enum BestellfixLoginResult {
            UnknownError,
            Successful,
            NotAuthorized,
            ConnectionError,
            InternalError,
        }

        public enum BestellfixUpdateResult {
            UnknownError,
            UpdateAvailable,
            NoUpdateAvailable,
            ConnectionError,
            InternalError,
            StatusError,
            Successful,
        }

        public enum MCLoginResultStatus {
            UnknownError,
            ConnectionError,
            CustomError,
        }

        /// <summary>
        /// NotAuthorized comes first here, so default(AGBConfirmationResult) is NotAuthorized
        /// rather than UnknownError; reordering members changes that default and any stored numeric
        /// values.
        /// </summary>
        public enum AGBConfirmationResult {
            NotAuthorized,
            UnknownError,
            Successful,
            ConnectionError,
            InternalError,
        }
    }
    
    /// <summary>
    /// Field names of backend JSON kept as constants so that readers and writers share one
    /// spelling. Some constants share a string: WebTemplateVersion and ClientVersion are both
    /// "version", FileLength and WebTemplateFileLength are both "file_length", and
    /// WebTemplateFileUrl and PublicFileUrl are both "public_file_url". Changing one of a pair does
    /// not change the other.
    /// </summary>
    public static class Parsing {
        public const string Platform = "platform";
        public const string PlatformVersion = "platform_version";
        public const string AppVersion = "app_version";
        public const string Username = "username";
        public const string Password = "password";
        public const string ProducerGuid = "producer_guid";
        public const string LastUpdate = "last_update";
        public const string ProducerId = "producer_id";
        public const string UseZip = "use_zip";
        public const string Success = "success";
        public const string Producers = "producers";
        public const string ErrorKey = "error";
        public const string Update = "update";
        public const string UpdateAvailable = "update_available";
        public const string MandatoryUpdate = "mandatory_update";
        public const string IsFullUpdate = "is_full_update";
        public const string ProductCategories = "product_categories";
        public const string Products = "products";
        public const string Items = "items";
        public const string Assets = "assets";
        public const string Asset = "asset";
        public const string Remarks = "remarks";
        public const string Deleted = "deleted";
        public const string New = "new";
        public const string Changed = "changed";
        public const string Remark = "remark";
        public const string Filenames = "filenames";
        public const string Files = "files";
        public const string Views = "views";
        public const string AssetsLength = "assets_length";
        public const string ViewsLength = "views_length";
        public const string FileLength = "file_length";
        public const string MD5Checksum = "md5_checksum";
        public const string Imprint = "imprint";
        public const string Privacy = "privacy_note";
        public const string TermsOfUse = "terms_of_use";
        public const string AdditionalContent = "additional_content";
        public const string ImageReference = "image_reference";
        public const string Guid = "guid";
        public const string WebTemplate = "bootstrap";
        public const string WebTemplateVersion = "version";
        public const string WebTemplateFileUrl = "public_file_url";
        public const string WebTemplateFileLength = "file_length";
        public const string DeviceId = "device_id";
        /// <summary>
        /// Camel case, unlike the snake_case keys around it; the string has to match the payload
        /// exactly, not the local naming pattern.
        /// </summary>
        public const string DeviceName = "deviceName";
        public const string ClientVersion = "version";
        public const string WindowsClientVersion = "windows_client_version";
        public const string AppUpdateWillWipeData = "will_wipe_data";
        public const string WipeMediathek = "wipe_mediathek";
        public const string WipeExpert = "wipe_expert";
        public const string WipeBestellfix = "wipe_bestellfix";
        public const string WipeBestellfixOrders = "wipe_bestellfix_orders";
        public const string Modules = "modules";
        public const string ModuleExpert = "expert";
        public const string ModuleBestellfix = "bestellfix";
        public const string ModuleBestellfixOrders = "bestellfix_orders";
        public const string ModuleIdentifier = "identifier";
        public const string ModuleLastRequestTime = "last_requested";

        /// <summary>
        /// Keys for Bestellfix, written as PascalCase German field names. Inside this class the
        /// unqualified Password means Bestellfix.Password ("Password"), not the outer
        /// Parsing.Password ("password").
        /// </summary>
        public static class Bestellfix {
            public const string User = "Email";
            public const string Password = "Password";
            public const string Token = "Token";
            public const string TokenExpiryDate = "Expires";
            public const string AppToken = "AppToken";
            public const string articles = "KatalogArtikel";
            public const string productFamilies = "ProduktFamilien";
            public const string productGroups = "ProduktGruppen";
            public const string variants = "Varianten";
            public const string ui = "UI";
            public const string valueLists = "WerteListen";
            public const string colors = "Farben";
            public const string colorGroups = "FarbGruppen";
            public const string colorShortNames = "FarbKuerzel";
            public const string surfaces = "Oberflaechen";
            public const string scripts = "Scripts";
            public const string document = "Dokument";
            public const string version = "Version";
            public const string timestamp = "Zeitstempel";
            public const string platform = "Plattform";
            public const string fileName = "FileName";
            public const string fileSize = "FileSize";
            public const string modified = "Modified";
            public const string created = "Created";
            public const string validUntil = "GueltigBis";
            /// <summary>
            /// Groups the eleven catalog section keys and leaves out the login, token, document and
            /// file metadata keys above; colorGroups is last in the array even though it is
            /// declared after colors, so code that walks the array by index reaches it last.
            /// </summary>
            public static readonly string[] updateInfoKeys = {
                                                              productFamilies, productGroups, articles, variants,
                                                              ui, valueLists, colors, colorShortNames, surfaces, scripts, colorGroups
                                                          };
        }

        public const string HubCms = "cms";
        public const string HubIdas = "idas";
        public const string Id = "id";
        public const string Name = "name";
        public const string Email = "email";
        public const string NormalizedName = "normalized_name";
        public const string Type = "type";
        public const string Title = "title";
        public const string FileReference = "file_reference";
        public const string PublicFileUrl = "public_file_url";
        public const string FileUrl = "file_url";
        public const string FileName = "file_name";
        public const string Tags = "tags";
        public const string ProductCategoryId = "product_category_id";
        public const string ItemId = "item_id";
        public const string MimeType = "mime_type";
        public const string AssetType = "asset_type";
        public const string AppDownloadUrl = "app_download_url";
        public const string Operation = "operation";
        public const string JobId = "job_id";
        public const string Status = "status";
        public const string ErrorCode = "error_code";
        public const string UserMessage = "user_message";
        public const string DebugMessage = "debug_message";
        public const string Message = "message";
        public const string PollInterval = "poll_interval";
        public const string Timestamp = "timestamp";
        public const string ExpertPackageUrl = "url";
        public const string ExpertPackageSize = "size";
        public const string ExpertAssets = "expert_assets";
        public const string ExpertData = "expert_data";
        public const string AdditionalFiles = "additional_files";
    }

    /// <summary>
    /// Its nested FileDownloadResult is a separate type from Communicator.FileDownloadResult, and
    /// inside this class the unqualified name refers to the nested one.
    /// </summary>
    public static class WebExtensions {
        /// <summary>
        /// Returns at once; the outcome reaches the caller only through responseCallback, and
        /// progressCallback gets fractions from 0 to 1. Both come from ProgressChanged and
        /// RunWorkerCompleted, which BackgroundWorker raises on the synchronization context active
        /// when RunWorkerAsync is called, such as the WPF UI thread.
        /// </summary>
        public static void DownloadFile(
            this WebRequest request, 
            string localFilename,
            int pauseDuration,
            Action<float> progressCallback,
            Action<FileDownloadResult, Exception> responseCallback)
        {
            var worker = new BackgroundWorker {WorkerReportsProgress = true};

            worker.DoWork += (sender, eventArgs) => {
                // Sleeps pauseDuration milliseconds on the worker thread, so the delay never
                // blocks the calling thread.
                Thread.Sleep(pauseDuration);
                try {
                    // GetResponse runs before File.Create, so if the request fails, for example
                    // with a WebException on an error status, the local file is never created or
                    // truncated.
                    var response = request.GetResponse();
                    using (var remoteStream = response.GetResponseStream())
                    using (var localFile = File.Create(localFilename)) {

                        remoteStream.ReadTimeout = Communicator.GeneralTimeout; //24 hours

                        // Reads until Read returns 0, which marks the end of the stream; the last
                        // chunk is usually shorter than the buffer, hence only bytesRead bytes are
                        // written.
                        var buffer = new byte[8192];
                        int bytesRead;
                        long totalBytesRead = 0;
                        while ((bytesRead = remoteStream.Read(buffer, 0, buffer.Length)) > 0) {
                            localFile.Write(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;
                            // ContentLength is -1 when the server sends no length, so progress is
                            // reported only when the size is known. totalBytesRead is a long, so
                            // the product is computed in 64 bits: with 2,000,000 bytes expected
                            // and 500,000 read, 500,000*100/2,000,000 gives 25.
                            if (response.ContentLength > 0) {
                                var percentage = (int) (totalBytesRead*100/response.ContentLength);
                                worker.ReportProgress(percentage);
                            }
                        }
                    }
                    // Storing true here, and the exception below, keeps the completion args' Error
                    // null; if DoWork threw instead, reading Result in the completion handler
                    // would itself throw.
                    eventArgs.Result = true; //Success
                } catch(Exception exception) {
                    eventArgs.Result = exception;
                }
            };

            // Turns the integer percentage into a fraction: 25 becomes 0.25f and 100 becomes 1.0f.
            worker.ProgressChanged += (sender, args) => 
                progressCallback.InvokeIfNotNull(args.ProgressPercentage*0.01f);

            worker.RunWorkerCompleted += (sender, eventArgs) => {
                // Any exception, including a read timeout from the limit set above, is reported as
                // Exception with the exception attached; otherwise the stored true maps to
                // Successful with a null exception.
                if (eventArgs.Result is Exception)
                    responseCallback.InvokeIfNotNull(FileDownloadResult.Exception, (Exception) eventArgs.Result);
                else
                    responseCallback.InvokeIfNotNull((bool)eventArgs.Result ? FileDownloadResult.Successful : FileDownloadResult.UnknownError, null);
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns the numeric code, e.g. 404 for NotFound, only for an HttpWebResponse; other
        /// WebResponse kinds give 0, so 0 means no HTTP status rather than a real code.
        /// </summary>
        public static int HttpStatusCode(this WebResponse response) {
            var httpWebResponse = response as HttpWebResponse;
            if (httpWebResponse != null)
                return (int) httpWebResponse.StatusCode;
            else
                return 0;
        }

        public enum FileDownloadResult {
            UnknownError,
            Successful,
            Exception,
        }
    }
}
