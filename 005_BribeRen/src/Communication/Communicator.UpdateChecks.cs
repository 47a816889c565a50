/*
 * Checks the backend for updates and queues the files they require as downloads. A Bestellfix
 * check compares server timestamps with stored ones, and script entries are queued as updates or
 * deletes. A client check reports whether a new client build exists and where to fetch it. The
 * expert flow asks for a check or a generation job and polls until the job leaves the queue, after
 * which its packages are queued. Results arrive through callbacks, and the shared state is Session
 * flags, DownloadOperationList and general values in the database; the stored last expert update
 * time is sent back on every expert request.
 */
using System.IO;
using System.Net;
using System.Threading;
using BribeRen.Model;
using Util;
using System.Collections.Generic;
using System;
using System.Linq;
using StringExtensions = Util.StringExtensions;
using Newtonsoft.Json.Linq;
using DictionaryExtensions = Util.DictionaryExtensions;
using Ionic.Zip;

namespace BribeRen.Communication
{
	public static partial class Communicator
	{
		/// <summary>
		/// Sends a GET to the Bestellfix update endpoint. The callback receives a status and the
		/// raw response, which can be null on failure.
		/// </summary>
		public static void BestellfixCheckUpdate(Action<BestellfixUpdateResult, object> resultCallback)
		{
			var url = new Uri(TorberioBaseUrlToClient, BestellfixCheckUpdateUrl).ToString();

			Log.WriteLine(string.Format("{0} {1}", url, GetMethod));
			try
			{
                WebRequest request = CreateBestellfixRequest(url, GetMethod, null);
                // Bestellfix requests use their own timeout instead of the default from
                // CreateRequest.
                request.Timeout = BestellfixTimeout;

                SendJson(request, (result, originalResponse, statusCode, exception) =>
                {
                    var torberioResult = BestellfixUpdateResult.UnknownError;
                    if (exception != null)
                    {
                        // An exception handed to the callback becomes InternalError.
                        // Session.BestellfixUpdateAvailable and the stored request time are left
                        // untouched in that case.
                        Log.WriteLine(string.Format("Bestellfix Update Check via Torberio failed with exception: {0}", exception.ToString()));
                        torberioResult = BestellfixUpdateResult.InternalError;
                    }
                    else
                    {
                        // The request time is stored and the flag cleared on every answered
                        // request. The flag becomes true only when the loop below finds a newer
                        // entry.
                        Model.Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateRequest, DateTime.Now);
                        Session.BestellfixUpdateAvailable = false;
                        torberioResult = BestellfixUpdateResult.NoUpdateAvailable;
                        // Get last update dates from DB
                        var lastUpdateLookup = Model.Database.GetLastUpdateBestellfixLookup();
                        if (result != null)
                        {
                            foreach (KeyValuePair<string, dynamic> entry in result)
                            {
                                // Only keys listed in Parsing.Bestellfix.updateInfoKeys with a
                                // non-null value take part; other keys in the response are
                                // ignored.
                                if (entry.Value != null && Parsing.Bestellfix.updateInfoKeys.Contains(entry.Key))
                                {
                                    // A key with no stored date falls back to tick 0 in UTC. Any
                                    // timestamp the server sends for that key therefore counts as
                                    // newer.
                                    var lastUpdate = Util.DictionaryExtensions.GetOrDefault(lastUpdateLookup, entry.Key, new DateTime(0, DateTimeKind.Utc));
                                    var updateInfo = (DateTime)entry.Value;
                                    // Timestamps without a kind are labelled UTC, the same kind as
                                    // the fallback above.
                                    if (updateInfo.Kind == DateTimeKind.Unspecified)
                                        updateInfo = DateTime.SpecifyKind(updateInfo, DateTimeKind.Utc);
                                    if (updateInfo > lastUpdate)
                                    {
                                        Session.BestellfixUpdateAvailable = true;
                                        torberioResult = BestellfixUpdateResult.UpdateAvailable;
                                        // One newer key is enough to report UpdateAvailable, so
                                        // the remaining keys are not examined.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    resultCallback(torberioResult, result);
                }, false, false);
			}
			catch (Exception exception)
			{
				// Exceptions thrown while building or sending the request land here and are
				// reported as ConnectionError, unlike exceptions passed into the callback.
				Log.WriteLine(exception);
				resultCallback(BestellfixUpdateResult.ConnectionError, null);
			}
		}

        /// <summary>
        /// Expects a JSON array of file objects. Only entries whose FileName starts with "Scripts"
        /// and ends in .js or .json are queued; null or empty input queues nothing.
        /// </summary>
        private static void AddBestellfixScriptsToFileDownloadList(dynamic result)
        {
            if (result != null && result.Length > 0)
            {
                // Creates the Bestellfix html and data folders, plus the parent folder of the
                // target, and adds one entry to the shared download list.
                Action<FileDownloadInfo.OperationType, string, string, string> addBestellfixScriptsFileHandling = (FileDownloadInfo.OperationType operation, string filename, string UriSourcePathKey, string length) =>
                {
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlBestellfixFolderPath);
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.DataBestellfixFolderPath);
                    var localPath = Path.Combine(Shared.Config.DataBestellfixFolderPath, filename);
                    // FileName can carry sub-folders, which Path.Combine keeps. For "Scripts/a.js"
                    // the target is DataBestellfixFolderPath/Scripts/a.js, so that Scripts folder
                    // must exist first.
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Path.GetDirectoryName(localPath));
                    // A missing size string gives length 0; otherwise it is parsed with 0 as the
                    // fallback.
                    DownloadOperationList.Add(new FileDownloadInfo
                    {
                        Operation = operation,
                        SourcePath = UriSourcePathKey,
                        SourceType = FileDownloadInfo.FileType.BestellfixFile,
                        AbsoluteDestinationPath = Path.Combine(Shared.Config.DataBestellfixFolderPath, filename),
                        Length = length != null ? StringExtensions.ParseInt64OrDefault(length, 0) : 0
                    });
                };

                foreach (JObject res in result)
                {
                    var file = Json.ToDictionary(res);
                    var filename = (string)(JToken)file["FileName"];
                    if (filename.StartsWith("Scripts"))
                    {
                        if (filename.EndsWith(".js") || filename.EndsWith(".json"))
                        {
                            var modified = (DateTime)(JToken)file["Modified"];
                            // GueltigBis is optional, so it is read with GetOrDefault, while
                            // FileName, Modified and FileSize are read with the indexer.
                            var gueltigBis = (DateTime?)(JToken)DictionaryExtensions.GetOrDefault(file, "GueltigBis");
                            var fileSize = (string)(JToken)file["FileSize"];

                            // The source is a relative URI that passes the file name as the name
                            // query parameter of the scripts endpoint.
                            var url = new Uri(string.Format("{0}?name={1}", BestellfixCheckScriptsUrl, filename), UriKind.Relative).ToString();

                            FileDownloadInfo.OperationType operation = FileDownloadInfo.OperationType.Update;
                            // Any GueltigBis value marks the file as withdrawn, so the entry
                            // becomes a Delete rather than an Update.
                            if (gueltigBis != null)
                            {
                                // Marked as deleted
                                operation = FileDownloadInfo.OperationType.Delete;
                            }
                            addBestellfixScriptsFileHandling(operation, filename, url, fileSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each argument left null is replaced by the matching session value: user by Session.User,
        /// password by Session.Password, app token by Session.BestellfixToken.
        /// </summary>
        private static Dictionary<string, object> CreateBestellfixJsonRequestContentWithEntries(string user = null, string password = null, string appToken = null)
        {
            var entries = new Dictionary<string, object>()
            {
                { "Email", user ?? Session.User },
                { "Password", password ?? Session.Password },
                { "AppToken", appToken ?? Session.BestellfixToken }
            };

            return entries;
        }

		public static void addTorberioToken(WebRequest request)
		{
			var torberioToken = Session.BestellfixToken;
			// The token header is added only when the session holds a token, so requests made
			// before one exists go out without it.
			if (torberioToken != null)
			{
				request.Headers.Add(BestellfixTokenHeader, torberioToken);
			}
		}

		public static void addTorberioApiVersion(WebRequest request)
		{
			request.Headers.Add(BestellfixApiVersionHeader, HubApiVersion);
		}

        /// <summary>
        /// Wraps CreateRequest and adds the token and API version headers that the Bestellfix
        /// endpoints receive.
        /// </summary>
        public static WebRequest CreateBestellfixRequest(string url, string method, string content = null)
        {
            var request = CreateRequest(url, method, content);
            addTorberioToken(request);
            addTorberioApiVersion(request);

            return request;
        }

        /// <summary>
        /// The callback receives the check result, the client download entry when an update exists
        /// (null otherwise) and whether the update will wipe data.
        /// </summary>
        public static void CheckIfClientUpdateAvailable(Action<ClientUpdateCheckResult, FileDownloadInfo?, bool> resultCallback)
		{
			// With client updates switched off, no request is made and the caller is told
			// NoUpdateAvailable.
			if (!Shared.Config.ClientUpdateEnabled)
			{
				Log.WriteLine("Skipping client update check by returning NoUpdateAvailable");
				resultCallback(ClientUpdateCheckResult.NoUpdateAvailable, null, false);
				return;
			}

			var url = string.Format("{0}{1}", BaseUrlToClient, "/windows_client_update");
			var entries = CreateJsonRequestContentWithEntries(false, null, null, null);
			// The running client version is sent so the server can decide whether a newer one
			// exists.
			entries["windows_client_version"] = Shared.Config.VersionSemVer;
			var content = Json.Serialize(entries);
			Log.WriteLine(string.Format("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(entries)));
			try
			{
				var request = CreateRequest(url, PostMethod, content);
				SendJson(request, (result, originalResponse, statusCode, exception) =>
				{
					var enumResult = ClientUpdateCheckResult.UnknownError;
					FileDownloadInfo? downloadInfo = null;
					// Status codes are classified first: 500 to 600 gives ServerError, 401 and 403
					// give NotAuthorized, and any other 4xx gives NoUpdateSupported. For example,
					// 404 becomes NoUpdateSupported and 200 stays UnknownError.
					if (statusCode >= 500 && statusCode <= 600)
					{
						enumResult = ClientUpdateCheckResult.ServerError;
					}
					else
					{
						if (statusCode == 401 || statusCode == 403)
						{
							enumResult = ClientUpdateCheckResult.NotAuthorized;
						}
						else
						{
							if (statusCode >= 400 && statusCode < 500)
							{
								enumResult = ClientUpdateCheckResult.NoUpdateSupported;
							}
						}
					}

					// The classification above is reported only on this failure path. A successful
					// answer is classified again from its JSON body.
					if (exception != null)
					{
						// A 200 response that failed with an IOException may still carry a JSON
						// body. If that body starts with '{' and has an "error" key, it is treated
						// as NoUpdateSupported.
						if (statusCode == 200 && exception is IOException)
						{
							// We probably invoked an old API, see if we got a JSON error
							// even though the content type is zip
							if (originalResponse.Length > 0 && originalResponse[0] == '{')
							{
								var jsonErrorResponse = Json.ToDictionary(Json.Parse(originalResponse));
								if (jsonErrorResponse.ContainsKey("error"))
								{
									enumResult = ClientUpdateCheckResult.NoUpdateSupported;
								}
							}
						}
						// Anything still UnknownError here becomes ConnectionError, for example a
						// failure with no usable status code.
						if (enumResult != ClientUpdateCheckResult.UnknownError)
						{
							Log.WriteLine(string.Format("We got an error with status code {0} and exception {1} ", statusCode,
								exception));
						}
						else
						{
							Log.WriteLine(string.Format("Check for client update wasn't successful: {0}, {1} Exception: {2}",
								statusCode, result, exception));
							enumResult = ClientUpdateCheckResult.ConnectionError;

						}
						resultCallback(enumResult, downloadInfo, false);
						return;
					}
					if (result == null)
					{
						Log.WriteLine(string.Format("Json result is null --> No connection possible!"));
						resultCallback(ClientUpdateCheckResult.ConnectionError, downloadInfo, false);
						return;
					}
					// Only a new_version_available value equal to true counts. Any other value
					// reports NoUpdateAvailable.
					if (result["new_version_available"] == true)
					{
						enumResult = ClientUpdateCheckResult.UpdateAvailable;
						if (result.ContainsKey("many_data"))
						{
							var data = result["many_data"];
							var dataDict = Json.ToDictionary(data);
							var soundPath = (dynamic)DictionaryExtensions.GetOrDefault(dataDict, "notification");
							// The sound is played only when "notification" holds a string. It runs
							// on the thread pool so the callback is not held up by playback.
							if (soundPath is string)
							{
								Log.WriteLine("New version availabe and maintenance sound found. Playing sound ...");
								ThreadPool.QueueUserWorkItem(operation =>
								{
									Audio.MaintenanceSound.Play(soundPath);
								});
							}
							else
							{
								Log.WriteLine("New version availabe but no valid maintenance sound found.");
							}
						}
						// The build is downloaded as a zip into the update folder.
						// DestinationFilename names the exe that the zip is expected to contain.
						downloadInfo = new FileDownloadInfo
						{
							Operation = FileDownloadInfo.OperationType.Update,
							AbsoluteDestinationPath = GetFullUpdateZipPath(),
							DestinationFilename = Path.GetFileName(GetFullUpdateExePath()),
							SourcePath = (string)result["next_version_file"],
							SourceType = FileDownloadInfo.FileType.ClientUpdate,
							// For downloading the new ClientUpdate, we have to use an empty username and password for authentication because
							// it has not yet been updated to the version supporting authentication
							SourceUsername = "",
							SourcePassword = ""
						};
					}
					else
					{
						enumResult = ClientUpdateCheckResult.NoUpdateAvailable;
					}
					// When the response lacks the wipe-data key, the flag defaults to false.
					resultCallback(enumResult, downloadInfo, (bool)result.GetOrDefault(Parsing.AppUpdateWillWipeData, false));
				}, false, false);
			}
			catch (Exception exception)
			{
				Log.WriteLine(exception);
				resultCallback(ClientUpdateCheckResult.ConnectionError, null, false);
			}
		}

		/// <summary>The new client's exe inside the update folder.</summary>
		static string GetFullUpdateExePath()
		{
			// The executable's path is UpdateFolderPath combined with AssemblyName + ".exe".
			return Path.Combine(Shared.Config.UpdateFolderPath, Shared.Config.AssemblyName + ".exe");
		}

		/// <summary>The client update zip; it is unpacked where it lies, inside the update folder.</summary>
		static string GetFullUpdateZipPath()
		{
			// This is the same path with the extension swapped, so the zip sits next to the exe as
			// AssemblyName + ".zip".
			return Path.ChangeExtension(GetFullUpdateExePath(), ".zip");
		}

		/**
		 * Expert interface
		 */

		public static void ExpertCheckUpdate(Action<ExpertUpdateResult> resultCallback, string username = null, string password = null, string producerGuid = null)
		{
			// Performs one update_check request without a job id and passes only the status to the
			// caller.
			ExpertUpdateOneStep("update_check", null, (resultEnum, resultJobId, resultPollInterval, resultFilesDict) =>
			{
				resultCallback(resultEnum);
			}, username, password, producerGuid);
		}

		public static void ExpertGenerateUpdate(Action<ExpertUpdateResult, dynamic> resultCallback, string username = null, string password = null)
		{
			// A null job id makes ExpertUpdatePoll start an update_generate job and poll it until
			// the job leaves the queue.
			ExpertUpdatePoll(null, (resultEnum, resultFilesDict) =>
			{
				resultCallback(resultEnum, resultFilesDict);
			}, username, password);
		}

		/// <summary>
		/// One expert request: the operation ("update_check", "update_generate", "update_status") for the job id;
		/// answers the status, the job id, the poll interval in seconds and the whole response.
		/// </summary>
		public static void ExpertUpdateOneStep(string operation, string jobId, Action<ExpertUpdateResult, string, int, dynamic> resultCallback, string username = null, string password = null, string producerGuid = null)
		{
			var url = string.Format("{0}{1}", BaseUrlToClient, "/expert");
			var entries = CreateJsonRequestContentWithEntries(false, username, password, producerGuid);
			entries[Parsing.Operation] = operation;
			entries[Parsing.JobId] = jobId;
			// The stored time of the last completed expert update is sent along and is null if
			// none was recorded. AddExpertFilesToFileDownloadList sets it once its files are
			// downloaded.
			entries[Parsing.Timestamp] = Model.Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastExpertUpdate);
			var content = Json.Serialize(entries);
			Log.WriteLine(string.Format("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(entries)));
			try
			{
				var request = CreateRequest(url, PostMethod, content);
				request.Timeout = GeneralTimeout;
				SendJson(request, (result, originalResponse, statusCode, exception) =>
				{
					var resultEnum = ExpertUpdateResult.UnknownError;
					if (exception != null)
					{
						Log.WriteLine(string.Format("Expert {0} failed with exception: {1}", operation, exception));
						resultEnum = ExpertUpdateResult.InternalError;
					}
					else if (result != null)
					{
						// A missing or unknown status string maps to StatusError.
						switch ((string)result.GetOrDefault(Parsing.Status, null))
						{
							case "update_available": resultEnum = ExpertUpdateResult.UpdateAvailable; break;
							case "no_update_available": resultEnum = ExpertUpdateResult.NoUpdateAvailable; break;
							case "queued": resultEnum = ExpertUpdateResult.Queued; break;
							case "ready": resultEnum = ExpertUpdateResult.Ready; break;
							case "job_not_found": resultEnum = ExpertUpdateResult.JobNotFound; break;
							default: resultEnum = ExpertUpdateResult.StatusError; break;
						}
					}
					// The job id and poll interval come from the response. A missing interval
					// defaults to 1 second.
					resultCallback(resultEnum, (string)result.GetOrDefault(Parsing.JobId, null), Convert.ToInt32(result.GetOrDefault(Parsing.PollInterval, 1L)), result);
				});
			}
			catch (Exception exception)
			{
				Log.WriteLine(exception);
				// If the request could not be sent, the result is ConnectionError with no job id,
				// interval 0 and no response.
				resultCallback(ExpertUpdateResult.ConnectionError, null, 0, null);
			}
		}

		/// <summary>
		/// Starts the generation of the expert update (no job id) or asks for the job's state, and asks again
		/// every poll interval while the job is queued; answers the final status and the response holding the packages.
		/// </summary>
		public static void ExpertUpdatePoll(string jobId, Action<ExpertUpdateResult, dynamic> resultCallback, string username = null, string password = null)
		{
			// Without a job id the call starts a generation job; with one it asks for that job's
			// status.
			ExpertUpdateOneStep(jobId == null ? "update_generate" : "update_status", jobId, (resultEnum, resultJobId, resultPollInterval, resultFilesDict) =>
			{
				if (resultEnum == ExpertUpdateResult.Queued)
				{
					// While the job is queued, a pool thread sleeps for the interval and asks
					// again. An interval of 5 waits 5000 ms. Polling repeats as long as the server
					// keeps answering Queued.
					ThreadPool.QueueUserWorkItem(state =>
					{
						Thread.Sleep(resultPollInterval * 1000);
						// The job id from the latest answer is used when present; otherwise the
						// previous id is kept.
						ExpertUpdatePoll(resultJobId ?? jobId, resultCallback, username, password);
					});
				}
				else
				{
					// Every status other than Queued, error statuses included, ends the polling
					// and reaches the caller with the full response.
					resultCallback(resultEnum, resultFilesDict);
				}
			}, username, password);
		}

		/// <summary>
		/// Queues the expert_assets and expert_data packages (zip files) for download into the expert html and data folders,
		/// and remembers the expert update once the files are downloaded.
		/// </summary>
		public static void AddExpertFilesToFileDownloadList(dynamic resultData)
		{
			// The dynamic response is converted to a dictionary here, so a response of any other
			// shape fails at this point.
			Dictionary<string, object> data = resultData;
			Action<string, string> addExpertPackage = (string packageKey, string folderPath) =>
			{
				// A package key the response lacks yields no dictionary, and that package is
				// skipped.
				var package = Json.ToDictionary(DictionaryExtensions.GetOrDefault(data, packageKey));
				if (package != null)
				{
					DownloadOperationList.Add(new FileDownloadInfo
					{
						Operation = FileDownloadInfo.OperationType.Update,
						SourcePath = (string)(JToken)package[Parsing.ExpertPackageUrl],
						SourceType = FileDownloadInfo.FileType.PrivateAbsolute,
						AbsoluteDestinationPath = Path.Combine(folderPath, packageKey + ".zip"),
						Length = (long?)(JToken)DictionaryExtensions.GetOrDefault(package, Parsing.ExpertPackageSize) ?? 0
					});
				}
			};
			addExpertPackage(Parsing.ExpertAssets, Shared.Config.HtmlExpertSystemFolderPath);
			addExpertPackage(Parsing.ExpertData, Shared.Config.DataExpertSystemFolderPath);

			// The response timestamp is used when it is a DateTime; otherwise the current local
			// time is used.
			var timestamp = DictionaryExtensions.GetOrDefault(data, Parsing.Timestamp) as DateTime? ?? DateTime.Now;
			// The timestamp is saved and the flag cleared only when this stored action runs. The
			// next expert request therefore still sends the old timestamp until the downloads have
			// finished.
			Session.ActionToPerformAfterExpertFilesDownload = () =>
			{
				Model.Database.SetGeneralValue(GeneralValue.Key.LastExpertUpdate, timestamp);
				Session.ExpertUpdateAvailable = false;
			};
		}

		/// <summary>
		/// Queues the files an update answer names under "files" (the views and assets packages, the imprint, privacy
		/// note and terms of use, the additional files) as downloads from the backend into the html folder, where
		/// UpdatingWindow unpacks the zip packages; records the imprint, privacy note and terms of use file names.
		/// </summary>
		public static void AddUpdateFilesToFileDownloadList(Dictionary<string, object> data)
		{
			var files = Json.ToDictionary(DictionaryExtensions.GetOrDefault(data, Parsing.Files));
			// Without a "files" entry, nothing is queued and no file names are recorded.
			if (files == null)
			{
				return;
			}
			// Convert.ToString turns a missing name into an empty string, and such entries are
			// skipped by returning null. A null length converts to 0.
			Func<object, object, string> addFile = (name, length) =>
			{
				var path = Convert.ToString(name);
				if (path.Length == 0)
				{
					return null;
				}
				// Only the file name is kept, so "a/b/views.zip" lands as
				// HtmlFolderPath/views.zip. Two entries with the same name get the same target.
				var fileName = Path.GetFileName(path);
				DownloadOperationList.Add(new FileDownloadInfo
				{
					Operation = FileDownloadInfo.OperationType.Update,
					SourcePath = path,
					SourceType = FileDownloadInfo.FileType.PublicRelative,
					AbsoluteDestinationPath = Path.Combine(Shared.Config.HtmlFolderPath, fileName),
					Length = Convert.ToInt64(length)
				});
				return fileName;
			};
			// Info files are queued without a length. Their file name is stored in the database
			// only when an entry was actually queued.
			Action<string, GeneralValue.Key> addInfoFile = (key, fileNameKey) =>
			{
				var fileName = addFile(DictionaryExtensions.GetOrDefault(files, key), null);
				if (fileName != null)
				{
					Model.Database.SetGeneralValue(fileNameKey, fileName);
				}
			};
			addFile(DictionaryExtensions.GetOrDefault(files, Parsing.Views), DictionaryExtensions.GetOrDefault(files, Parsing.ViewsLength));
			addFile(DictionaryExtensions.GetOrDefault(files, Parsing.Assets), DictionaryExtensions.GetOrDefault(files, Parsing.AssetsLength));
			addInfoFile(Parsing.Imprint, GeneralValue.Key.DynamicImpressumFileName);
			addInfoFile(Parsing.Privacy, GeneralValue.Key.DynamicPrivacyFileName);
			addInfoFile(Parsing.TermsOfUse, GeneralValue.Key.DynamicTermsOfUseFileName);
			// Each additional file is an object with a name and a "length". A missing list
			// enumerates nothing, as the code relies on Json.Enumerate for that.
			foreach (var file in Json.Enumerate<Dictionary<string, object>>(DictionaryExtensions.GetOrDefault(files, Parsing.AdditionalFiles)))
			{
				addFile(DictionaryExtensions.GetOrDefault(file, Parsing.Name), DictionaryExtensions.GetOrDefault(file, "length"));
			}
		}
	}
}
