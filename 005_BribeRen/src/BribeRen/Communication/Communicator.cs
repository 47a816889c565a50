using System.IO;
using System.Net;
using System.Threading;
using BribeRen.Model;
using Util;
using System.Collections.Generic;
using Awesomium.Core;
using System;
using System.Linq;
using Shared;
using Parsing;
using StringExtensions = Util.StringExtensions;
using Newtonsoft.Json.Linq;
using DictionaryExtensions = Util.DictionaryExtensions;
using Ionic.Zip;

namespace BribeRen.Communication
{
	public static partial class Communicator
	{
		public static void BestellfixCheckUpdate(Action<BestellfixUpdateResult, object> resultCallback)
		{
			var url = new Uri(TorberioBaseUrlToClient, BestellfixCheckUpdateUrl).ToString();

			Log.WriteLine(string.Format("{0} {1}", url, GetMethod));
			try
			{
                WebRequest request = CreateBestellfixRequest(url, GetMethod, null);
                request.Timeout = BestellfixTimeout;

                SendJson(request, (result, originalResponse, statusCode, exception) =>
                {
                    var torberioResult = BestellfixUpdateResult.UnknownError;
                    if (exception != null)
                    {
                        Log.WriteLine(string.Format("Bestellfix Update Check via Torberio failed with exception: {0}", exception.ToString()));
                        torberioResult = BestellfixUpdateResult.InternalError;
                    }
                    else
                    {
                        Model.Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateRequest, DateTime.Now);
                        Session.BestellfixUpdateAvailable = false;
                        torberioResult = BestellfixUpdateResult.NoUpdateAvailable;
                        // Get last update dates from DB
                        var lastUpdateLookup = Model.Database.GetLastUpdateBestellfixLookup();
                        if (result != null)
                        {
                            foreach (KeyValuePair<string, dynamic> entry in result)
                            {
                                if (entry.Value != null && Parsing.Bestellfix.updateInfoKeys.Contains(entry.Key))
                                {
                                    var lastUpdate = Util.DictionaryExtensions.GetOrDefault(lastUpdateLookup, entry.Key, new DateTime(0, DateTimeKind.Utc));
                                    var updateInfo = (DateTime)entry.Value;
                                    if (updateInfo.Kind == DateTimeKind.Unspecified)
                                        updateInfo = DateTime.SpecifyKind(updateInfo, DateTimeKind.Utc);
                                    if (updateInfo > lastUpdate)
                                    {
                                        Session.BestellfixUpdateAvailable = true;
                                        torberioResult = BestellfixUpdateResult.UpdateAvailable;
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
				Log.WriteLine(exception);
				resultCallback(BestellfixUpdateResult.ConnectionError, null);
			}
		}

        private static void AddBestellfixScriptsToFileDownloadList(dynamic result)
        {
            if (result != null && result.Length > 0)
            {
                Action<FileDownloadInfo.OperationType, string, string, string> addBestellfixScriptsFileHandling = (FileDownloadInfo.OperationType operation, string filename, string UriSourcePathKey, string length) =>
                {
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlBestellfixFolderPath);
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.DataBestellfixFolderPath);
                    var localPath = Path.Combine(Shared.Config.DataBestellfixFolderPath, filename);
                    FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Path.GetDirectoryName(localPath));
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
                    var filename = (string)file["FileName"];
                    if (filename.StartsWith("Scripts"))
                    {
                        if (filename.EndsWith(".js") || filename.EndsWith(".json"))
                        {
                            var modified = (DateTime)file["Modified"];
                            var gueltigBis = (DateTime?)DictionaryExtensions.GetOrDefault(file, "GueltigBis");
                            var fileSize = (string)file["FileSize"];

                            var url = new Uri(string.Format("{0}?name={1}", BestellfixCheckScriptsUrl, filename), UriKind.Relative).ToString();

                            FileDownloadInfo.OperationType operation = FileDownloadInfo.OperationType.Update;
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
			if (torberioToken != null)
			{
				request.Headers.Add(BestellfixTokenHeader, torberioToken);
			}
		}

		public static void addTorberioApiVersion(WebRequest request)
		{
			request.Headers.Add(BestellfixApiVersionHeader, HubApiVersion);
		}

        public static WebRequest CreateBestellfixRequest(string url, string method, string content)
        {
            var request = CreateRequest(url, method, content);
            addTorberioToken(request);
            addTorberioApiVersion(request);

            return request;
        }

        public static void CheckIfClientUpdateAvailable(Action<ClientUpdateCheckResult, FileDownloadInfo?, bool> resultCallback)
		{
			if (!Shared.Config.ClientUpdateEnabled)
			{
				Log.WriteLine("Skipping client update check by returning NoUpdateAvailable");
				resultCallback(ClientUpdateCheckResult.NoUpdateAvailable, null, false);
				return;
			}

			var url = string.Format("{0}{1}", BaseUrlToClient, "/windows_client_update");
			var entries = CreateJsonRequestContentWithEntries(false, null, null, null);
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
					if (statusCode > 500 && statusCode <= 600)
					{
						enumResult = ClientUpdateCheckResult.ServerError;
					}
					else
					{
						if (statusCode == 401 || statusCode == 403)
						{
							enumResult = ClientUpdateCheckResult.UserAuthenticationError;
						}
						else
						{
							if (statusCode >= 400 && statusCode < 500)
							{
								enumResult = ClientUpdateCheckResult.NoUpdateSupported;
							}
						}
					}

					if (exception != null)
					{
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
					var didMakeSound = false;
					if (result["new_version_available"] == true)
					{
						enumResult = ClientUpdateCheckResult.UpdateAvailable;
						if (result.ContainsKey("many_data"))
						{
							var data = result["many_data"];
							var dataDict = Json.ToDictionary(data);
							var soundPath = (dynamic)DictionaryExtensions.GetOrDefault(dataDict, "notification");
							if (soundPath is string)
							{
								Log.WriteLine("New version availabe and maintenance sound found. Playing sound ...");
								ThreadPool.QueueUserWorkItem(operation =>
								{
									Audio.StationMonitoring.Play(soundPath);
								});
								didMakeSound = true;
							}
							else
							{
								Log.WriteLine("New version availabe but no valid maintenance sound found.");
							}
						}
						downloadInfo = new FileDownloadInfo
						{
							Operation = FileDownloadInfo.OperationType.DownloadUpdate,
							AbsoluteDestinationPath = GetFullUpdateZipPath(),
							DestinationFilename = Path.GetFileName(GetFullUpdateExePath()),
							SourcePath = (string)result["next_version_file"],
							SourceType = FileDownloadInfo.FileType.UpdatedClient,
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
					resultCallback(enumResult, downloadInfo, didMakeSound);
				}, false, false);
			}
			catch (Exception exception)
			{
				Log.WriteLine(exception);
				resultCallback(ClientUpdateCheckResult.ConnectionError, null, false);
			}
		}

		/**
		 * Expert interface
		 */

		public static void ExpertCheckUpdate(Action<ExpertUpdateResult> resultCallback, string username = null, string password = null, string producerGuid = null)
		{
			ExpertUpdateOneStep("update_check", null, (resultEnum, resultJobId, resultPollInterval, resultFilesDict) =>
			{
				resultCallback(resultEnum);
			}, username, password, producerGuid);
		}

		public static void ExpertGenerateUpdate(Action<ExpertUpdateResult, dynamic> resultCallback, string username = null, string password = null)
		{
			ExpertUpdatePoll(null, (resultEnum, resultFilesDict) =>
			{
				resultCallback(resultEnum, resultFilesDict);
			}, username, password);
		}
	}
}
