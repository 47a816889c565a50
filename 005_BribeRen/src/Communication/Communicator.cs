using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;

using System.IO;


using Util;
using BribeRen.Model;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace BribeRen.Communication {
    /// <summary>
    /// Provides all methods and constants to communicate with the server.
    /// </summary>
    public static partial class Communicator {

        // types of postable content

        /// <summary>
        /// Key for the AGB-acceptance-data.
        /// </summary>
        private const string AGBConfirmation = "ZustimmungsInfo";

        /// <summary>
        /// A part of the url to access client related features.
        /// </summary>
        private const string ClientsUrlPart = "/clients";



        /// <summary>
        /// POST method for request to the server.
        /// </summary>
        public const string PostMethod = "POST";

        /// <summary>
        /// GET method for request to the server.
        /// </summary>
        public const string GetMethod = "GET";

        /// <summary>
        /// PUT method for request to the server.
        /// </summary>
        public const string PutMethod = "PUT";

        /// <summary>
        /// Indicator for the platform where the app is running.
        /// </summary>
        private const string Platform = "windows_desktop_app";

        /// <summary>
        /// The timeout for all communications with the server.
        /// </summary>
        public const int GeneralTimeout = 24 * 60 * 60 * 1000;


		/// <summary>
		/// The final part of the url for update info request.
		/// </summary>
		private const string BestellfixCheckUpdateInfo = "UpdateInfo";

		/// <summary>
		/// The final part of the url for bestellfix login request.
		/// </summary>
		private const string BestellfixLoginAuthenticate = "Login/Authenticate";

		/// <summary>
		/// The final part of the url for the static file check.
		/// </summary>
		private const string BestellfixCheckScripts = "StaticFile";

		/// <summary>
		/// The final part of the url for the settings.
		/// </summary>
		private const string BestellfixSettings = "Settings";

		/// <summary>
		/// The part of the url for the api.
		/// </summary>
		private const string BestellfixApi = "api";

		/// <summary>
		/// The final part of the url for the articles
		/// </summary>
		private const string BestellfixArticles = "Artikel";

		/// <summary>
		/// The final part of the url for value lists
		/// </summary>
		private const string BestellfixValueLists = "WerteListe";


		/// <summary>
		/// The final part of the url for color shortnames
		/// </summary>
		private const string BestellfixColorShortNames = "FarbKuerzel";

		/// <summary>
		/// The final part of the url for product grouos
		/// </summary>
		private const string BestellfixProductGroups = "ProduktGruppe";

		/// <summary>
		/// The final part of the url for color groups
		/// </summary>
		private const string BestellfixColorGroups = "FarbGruppen";

		/// <summary>
		/// The final part of the url for incolored colors
		/// </summary>
		private const string BestellfixColors = "Farben";

		/// <summary>
		/// The final part of the url for surfaces
		/// </summary>
		private const string BestellfixSurface = "Oberflaeche";

		/// <summary>
		/// Header name for the response token
		/// </summary>
		private const string BestellfixTokenHeader = "X-Gdl-AuthToken";

		/// <summary>
		/// The name for the api version header parameter
		/// </summary>
		private const string BestellfixApiVersionHeader = "X-Gdl-APIVersion";

		/// <summary>
		/// The api version sent in the api version header
		/// </summary>
		private const string HubApiVersion = "1.0";

		/// <summary>
		/// The timeout for requests to Gandalan
		/// </summary>
		public const int BestellfixTimeout = 90000;


        /// <summary>
        /// The final part of the url for download the asset.
        /// </summary>
        public const string assetsUrlPart = "assets";

		/// <summary>
		/// The part for the checksums in the url 
		/// </summary>
		private const string AssetMD5Checksum = "/" + assetsUrlPart + "/md5/";

		/// <summary>
		/// The url from which an asset without file url is downloaded (with the user's credentials)
		/// </summary>
		public static string DynamicAssetDownloadUrl(string assetId) {
			return string.Format("{0}/{1}/{2}", BaseUrlToClient, assetsUrlPart, assetId);
		}


		/// <summary>
		/// Represents the Url for the Bestellfix application <seealso cref="Shared.Config"/>
		/// </summary>
		private static Uri TorberioBaseUrlToClient { 
			get { 
				return new Uri (Shared.Config.TorberioBaseUrl);
			} 
		}


        #region general

		private static Action<FileDownloadInfo.OperationType, string, string, string> updateDownloadingFileProcessAction;
		private static Action<object> updateDownloadButtonListAction;
		private static Action<object> updateSelectedAssetState;

        public static WebRequest ConfirmAGB(string AGBToConfirm, Action<string, AGBConfirmationResult, Dictionary<string, object>> resultCallback) {

            string url = new Uri(TorberioBaseUrlToClient, AGBConfirmationUrl).ToString();
            var fileToConfirm = Shared.Config.agbFiles[AGBToConfirm];
            
			string document = (string)fileToConfirm["document_identifier"];
            string version = (string)fileToConfirm["version"];

            Dictionary<string, object> content = new Dictionary<string, object>();
            content.Add("Dokument", document);
            content.Add("Version", version);
            content.Add("Zeitstempel", DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture));
            content.Add("Plattform", Platform);

            var serializedContent = Json.Serialize(content);

            Log.WriteLine(string.Format("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(content)));

            WebRequest request = null;
            try {
				request = CreateBestellfixRequest (url, PostMethod, serializedContent);
                request.Timeout = Communicator.BestellfixTimeout;
                SendJson(request, (result, originalResponse, statusCode, exception) => {
                    Communicator.AGBConfirmationResult confirmationResult = AGBConfirmationResult.UnknownError;

                    if (statusCode == 200) {
                        confirmationResult = AGBConfirmationResult.Successful;
                    }
                    else if (statusCode == 401) {
                        confirmationResult = AGBConfirmationResult.NotAuthorized;
                    }
                    else if(exception != null) {
                        Log.WriteLine(string.Format("confirming agb failed with exception: {0}", exception));
                        confirmationResult = AGBConfirmationResult.InternalError;
                    }
                    else {
                        confirmationResult = AGBConfirmationResult.UnknownError;
                    }

                    resultCallback(AGBToConfirm, confirmationResult, result);
                });
            }
            catch (Exception e) {
                Log.WriteLine(e);
                resultCallback(AGBToConfirm, AGBConfirmationResult.ConnectionError, null);
            }

            return request;
        }

        public static void BackupData(string user, Action<DataBackupResult, string> resultCallback) {
            Action<HubResultStatus> action = (hubResultStatus) => {
                if (hubResultStatus == HubResultStatus.Successful) {
                    ExecuteBackupData(user, resultCallback);
                } else {
                    resultCallback(DataBackupResult.InternalError, null);
                }
            };

           getBackendURLs(action);
        }

        private static void ExecuteBackupData(string user, Action<DataBackupResult, string> resultCallback) {

            var url = string.Format("{0}{1}?email={2}", TorberioBaseUrlToClient, "Backup", Uri.EscapeDataString(user));

            Log.WriteLine(string.Format("{0} {1}", url, PostMethod));

            try {
                WebRequest request = CreateBestellfixRequest(url, PostMethod, "");
                request.Timeout = Communicator.BestellfixTimeout;

                SendJson(request, (result, originalResponse, statusCode, exception) => {
                    bool successfulResult = statusCode == 202;
                    bool userNotFoundErrorDetected = statusCode == 404;
                    bool backupAlreadyInProgress = statusCode == 403;

                    DataBackupResult backupResult = DataBackupResult.UnknownError;
                    string status = null;

                    if (exception != null) {
                        exception.As<WebException>(e => {
                            backupResult = DataBackupResult.InternalError;
                        });
                    } else {
                        status = result.GetOrDefault("status", default(string));
                        if (successfulResult) {
                            backupResult = DataBackupResult.Successful;
                        } else if (userNotFoundErrorDetected) {
                            backupResult = DataBackupResult.UserNotFound;
                        } else if (backupAlreadyInProgress) {
                            backupResult = DataBackupResult.AlreadyInProgress;
                        }
                    }
                    resultCallback(backupResult, status);
                }, true, true);
            } catch (Exception e) {
                Log.WriteLine(e);
                resultCallback(DataBackupResult.ConnectionError, null);
            }



        }

        private static string PlatformVersion {
            get {
                return Environment.OSVersion.ToString();
            }
        }

        private static string BaseUrlToVersion {
            get {
                return string.Format("{0}/{1}", Shared.Config.BaseUrl, Shared.Config.BackendInterfaceVersion);
            }
        }

        private static string BaseUrlToClient {
            get {
                return string.Format("{0}{1}", BaseUrlToVersion, ClientsUrlPart);
            }
        }

        private static Dictionary<string, object> CreateJsonRequestContentWithEntries(bool lastUpdate = false,  string user = null, string password = null, string producerGuid = null) {
            var content = new Dictionary<string, object> {
                { "username", user ?? Session.User},
                { "password", password ?? Session.Password},
                { "producer_guid", producerGuid ?? Session.ProducerGuid},
                { "platform", Platform },
                { "platform_version", PlatformVersion },
                { "app_version", Shared.Config.VersionSemVer},
                { "device_id", Session.DeviceId},
            };

            var producerId = Database.GetGeneralNullableValue<long>(GeneralValue.Key.ProducerId);
            if(producerId.HasValue) {
                content["producer_id"] = producerId.Value;
            }

            if(lastUpdate) {
                content["last_update"] = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate);
            }

            return content;
        }

		private static List<Dictionary<string, object>> createLastRequestModuleEntries() {
			DateTime? expertRequestTime = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastExpertUpdate);
			DateTime? bestellfixRequestTime = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastBestellfixUpdateRequest);
			DateTime? bestellfixOrdersRequestTime = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.BestellfixLastFullSyncDate);

			List<Dictionary<string, object>> lastRequestModuleEntries = new List<Dictionary<string, object>>();
            var addRequestTimeToList = new Action<string, DateTime?>((identifier, requestTime) => {
				if (requestTime != null) {
					lastRequestModuleEntries.Add (new Dictionary<string, object>{{"identifier", identifier}, {"last_requested", requestTime}});
				}
			});
			addRequestTimeToList ("expert", expertRequestTime);
			addRequestTimeToList ("bestellfix", bestellfixRequestTime);
			addRequestTimeToList ("bestellfix_orders", bestellfixOrdersRequestTime);
			return lastRequestModuleEntries;
		}


        private static string SerializedJsonRequestContentWithHiddenData(Dictionary<string, object> content) {
            if (content != null) {
                var secureContent = new Dictionary<string, object>(content);
                var secureKeys = new string[]{"password", "Password", "Token"};
                foreach (var key in secureKeys) {
                    if (secureContent.ContainsKey(key)) {
                        secureContent[key] = "<hidden>";
                    }
                }
                return Json.Serialize(secureContent);
            }
            return null;
        }

        public static WebRequest CreateRequest(string url, string method, string content) {
            WebRequest request = WebRequest.CreateDefault(new Uri(url));
            request.Method = method;
			request.Timeout = -1; // wegen async upload und download
            request.ContentType = "application/json";
            if (content != null) {
                request.WriteRequestString(content);
            }

            return request;
        }

        public static void SendJson(WebRequest request, Action<Dictionary<string, dynamic>, string, int, Exception> jsonResponse, bool catchNotFound = false, bool catchForbidden = false) {
            sendWebRequest(request, (originalResponse, statusCode, exception) => {
                
                Dictionary<string, dynamic> result = Json.Deserialize<Dictionary<string, dynamic>>(originalResponse);
				Log.WriteLine(string.Format("Response ({0}): {1}", statusCode, Environment.NewLine + SerializedJsonRequestContentWithHiddenData(result)));
                jsonResponse(result, originalResponse, statusCode, exception);
            }, catchNotFound, catchForbidden);
        }

        public static void SendRequest(WebRequest request, Action<string, int, Exception> webRequestCallback, bool catchNotFound = false, bool catchForbidden = false) {
            sendWebRequest(request, (originalResponse, statusCode, exception) => {
                String tempOriginalResponse = "";
                if(originalResponse != null) {
                    tempOriginalResponse = originalResponse;
                }
                Log.WriteLine(string.Format("Response ({0}): {1}", statusCode, Environment.NewLine + tempOriginalResponse.ToString()));
                webRequestCallback(originalResponse, statusCode, exception);
            }, catchNotFound, catchForbidden);
        }

        
        private static void SendJsonWithArrayResponse(WebRequest request, Action<object[], string, int, Exception> jsonResponse, bool catchNotFound = false) {
            sendWebRequest(request, (originalResponse, statusCode, exception) => {
                
                Object[] result = Json.Deserialize<Object[]>(originalResponse);
                Log.WriteLine(string.Format("Response ({0}): {1}", statusCode, Environment.NewLine + Json.Serialize(result)));
                jsonResponse(result, originalResponse, statusCode, exception);
            }, catchNotFound);
        }

        private static void sendWebRequest(WebRequest request, Action<string, int, Exception> jsonResponseCallback, bool catchNotFound = false, bool catchForbidden = false) {
            Exception responseException = null;
            request.Send((response, ex) => {
                if (ex != null) {
                    responseException = ex;
                    if(ex.GetType() == typeof(WebException)) {
                        Log.WriteLine(string.Format("WebRequest error. Status {0}: {1}", (((WebException)ex).Status).ToString(), ex.Message));
                    } else {
                        Log.WriteLine(ex);
                    }
                }

                // a non-2xx answer comes as a WebException: take its status code and body
                response = response ?? (ex as WebException)?.Response;
                int statusCode = response.HttpStatusCode();
                string responseString = response != null ? response.ReadResponseString() : null;

                if (response != null) {
                    response.Close();
                }
                jsonResponseCallback(responseString, statusCode, ex);
            }, catchNotFound, catchForbidden);
        }
		private static void SendMultipleFileRequests(HashSet<Tuple<string, WebRequest>> requests, Action<WebExtensions.FileDownloadResult, Exception> successCallback) {
			BackgroundWorker worker;
			worker = new BackgroundWorker ();
			worker.DoWork += delegate(object sender, DoWorkEventArgs eventArgs) {
				foreach (Tuple<string, WebRequest> arg in requests) {

					try {
						string localFilePath = arg.Item1;
						WebRequest request = arg.Item2;

						var response = request.GetResponse();
						using (var stream = response.GetResponseStream()) {
							using (var fileStream = File.Create(localFilePath)) {
								stream.ReadTimeout = GeneralTimeout;
								byte[] buffer = new byte[8192];

								int bytesRead;
								long totalBytesWritten = 0;

								while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0) {
									fileStream.Write(buffer, 0, bytesRead);
									totalBytesWritten += bytesRead;
								}

							}
						}
						eventArgs.Result = true;

					} catch (Exception ex) {
						eventArgs.Result = ex;
						break;
					}
				}
			};

			worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs eventArgs) {
				if (eventArgs.Result is Exception) {
					successCallback.InvokeIfNotNull(WebExtensions.FileDownloadResult.Exception, (Exception)eventArgs.Result);
				} else {
					successCallback.InvokeIfNotNull((bool)eventArgs.Result ? WebExtensions.FileDownloadResult.Successful : WebExtensions.FileDownloadResult.UnknownError, null);
				}
			};

			worker.RunWorkerAsync();
		}

		public static void SendFileRequest(this WebRequest request, string localFilePath, int pauseDuration, Action<float> progressCallback, Action<WebExtensions.FileDownloadResult, Exception> finishedCallback) {
			request.DownloadFile(localFilePath, pauseDuration, progressCallback, (result, ex) => {
				if (ex != null && ex.GetType() == typeof(WebException)) {
					WebException webEx = (WebException)ex;
					if (webEx.Status == WebExceptionStatus.RequestCanceled) {
						Log.WriteLine(string.Format("WebExceptionStatus.RequestCanceled. Status {0}: {1}", webEx.Status.ToString(), ex.Message));
					} else {
						Log.WriteLine(string.Format("WebRequest error. Status {0}: {1}", webEx.Status.ToString(), ex.Message));
					}
				} else if (ex != null){
					Log.WriteLine(ex);
				}

				Log.WriteLine("Response: " + result);
				finishedCallback(result, ex);
			});
		}

		/// <summary>
		/// Downloads the file's source to its destination path (creating the folder) in the background; progress is a
		/// fraction 0..1 (negative: unknown); both callbacks come back on the caller's thread. Abort the returned request to cancel.
		/// </summary>
		public static WebRequest DownloadFile(FileDownloadInfo fileInfo, Action<float> progressCallback, Action<FileDownloadResult> resultCallback) {
			WebRequest request = null;
			try {
				var localFilePath = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(fileInfo.AbsoluteDestinationPath);
				request = CreateFileDownloadRequest(fileInfo);
				request.SendFileRequest(localFilePath, 0, progressCallback, (result, ex) => {
					var downloadResult = FileDownloadResult.UnknownError;
					if (result == WebExtensions.FileDownloadResult.Successful) {
						downloadResult = FileDownloadResult.Successful;
					} else if (ex is WebException) {
						downloadResult = ((WebException)ex).Status == WebExceptionStatus.RequestCanceled ? FileDownloadResult.Canceled : FileDownloadResult.ConnectionError;
					} else if (ex != null) {
						downloadResult = FileDownloadResult.InternalError;
					}
					resultCallback(downloadResult);
				});
			} catch (Exception e) {
				Log.WriteLine(e);
				resultCallback(e is WebException ? FileDownloadResult.ConnectionError : FileDownloadResult.InternalError);
			}
			return request;
		}

		/// <summary>
		/// The request for a file download: Bestellfix files from Torberio with the token, relative paths from the
		/// backend's base url, files without url from the client interface with the credentials, all others from their url.
		/// </summary>
		private static WebRequest CreateFileDownloadRequest(FileDownloadInfo fileInfo) {
			switch (fileInfo.SourceType) {
				case FileDownloadInfo.FileType.BestellfixFile:
					return CreateBestellfixRequest(new Uri(TorberioBaseUrlToClient, fileInfo.SourcePath).ToString(), GetMethod);
				case FileDownloadInfo.FileType.PublicRelative:
				case FileDownloadInfo.FileType.PrivateHashed:
					return CreateRequest(string.Format("{0}/{1}", Shared.Config.BaseUrl, fileInfo.SourcePath.TrimStart('/')), GetMethod, null);
				case FileDownloadInfo.FileType.PrivateRelative:
					return CreateRequest(fileInfo.SourcePath, PostMethod, Json.Serialize(CreateJsonRequestContentWithEntries(false, fileInfo.SourceUsername, fileInfo.SourcePassword)));
				default:
					return CreateRequest(fileInfo.SourcePath, GetMethod, null);
			}
		}

        #endregion

        #region json parsing

		private static T ParseError<T>(dynamic value, T defaultResult, Func<string, T> mapping) {

            string idFromBackend = null;
          
            if (value is string) {
                // nur ein string mit der error-code
                idFromBackend = (string)value;
            }
            else {

                ((object)value).As<JObject>((jObject) => {

					idFromBackend = (string)jObject ["id"];
				});
            }

			if (idFromBackend.IsNullOrWhiteSpace ()) {
				return defaultResult;
			} else {
               
                return mapping(idFromBackend);
			}
        }

		public static string AddWebTemplateToDownloadListIfNeeded(Dictionary<string, object> data) {
			Dictionary<string, dynamic> bootstrapDescription = null;

			string pendingVersion = null;
			string version = null;
			string publicFileUrl = null;
			long file_length = 0;

			if (data.ContainsKey("bootstrap")) {
				bootstrapDescription = Json.ToDictionary((dynamic)data["bootstrap"]);

				version = (string)bootstrapDescription.GetOrDefault("version", default(string));
				publicFileUrl = (string)bootstrapDescription.GetOrDefault("public_file_url", default(string));
				file_length = (long)bootstrapDescription.GetOrDefault("file_length", default(long));

			}

			bool webTemplateExists = !version.IsNullOrWhiteSpace() && !publicFileUrl.IsNullOrWhiteSpace();

			if (webTemplateExists) {
				var localVersion = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.WebTemplateVersion);
				bool webTemplateNeedsUpdate = localVersion.IsNullOrWhiteSpace() || !localVersion.Equals(version);
				if (webTemplateNeedsUpdate) {
					Log.WriteLine("web template needs update");
					pendingVersion = version;

					// List web template if needed
					FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.WebPagesFolderPath);
					FileDownloadInfo req = new FileDownloadInfo() {
						Operation = FileDownloadInfo.OperationType.Update,
						SourcePath = publicFileUrl,
						SourceType = FileDownloadInfo.FileType.WebTemplate,
						AbsoluteDestinationPath = Path.Combine(Shared.Config.WebPagesFolderPath, Path.GetFileName(publicFileUrl)),
						Length = file_length
					};
					DownloadOperationList.Add(req);
				} else {
					Log.WriteLine("web template doesn't need update");
				}
			}

			return pendingVersion;
		}


        #endregion

		#region bestellfix communication

		/// <summary>
		/// Performs the login request for Bestellfix.
		/// </summary>
		/// <param name="resultCallback">result if the login was successful then token otherwise null</param>
		/// <param name="username">Username in which case the current logged in user is taken for this field</param>
		/// <param name="password">Password in which case the current logged in user is taken for this field</param>
		public static void BestellfixLogin(Action<BestellfixLoginResult, Dictionary<string, object>, string> resultCallback, string username = null, string password = null) {

			string url = new Uri(TorberioBaseUrlToClient, BestellfixLoginUrl).ToString();
			var content = CreateBestellfixJsonRequestContentWithEntries(username, password, Shared.Config.TorberioAppToken);
            string serializedContent = Json.Serialize(content);
			Log.WriteLine(string.Format("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(content)));

			try {
				WebRequest request = CreateBestellfixRequest (url, method: PostMethod, content: serializedContent);
				request.Timeout = Communicator.BestellfixTimeout;

				SendJson(request, (result, originalResponse, statusCode, exception) => {
					BestellfixLoginResult loginResult = BestellfixLoginResult.UnknownError;

					if (statusCode == 401) {
						loginResult = BestellfixLoginResult.NotAuthorized;
					}
					else if(exception != null) {
						loginResult = BestellfixLoginResult.InternalError;
						exception.As<WebException>((e) => {
							if(e.Status == WebExceptionStatus.Timeout || e.Status == WebExceptionStatus.ReceiveFailure) {
								loginResult = BestellfixLoginResult.ConnectionError;
							}
						});
						Log.WriteLine(string.Format("Login to Gandalan failed with exception: {0}", exception));
					} else {
						// successful
						loginResult = BestellfixLoginResult.Successful;
					}

					resultCallback(loginResult, result, originalResponse);
				});
			} catch (Exception e) {
				Log.WriteLine (e);
				resultCallback (BestellfixLoginResult.ConnectionError, null, null);
			}
		}

		#endregion
	}
}
