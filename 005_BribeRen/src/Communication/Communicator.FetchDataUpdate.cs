/*
 * Asks the server REST API for fresh catalog data and the client REST API for a newer client
 * build, both through WebPage.GetJSON callbacks. FetchDataUpdate turns the JSON reply into an
 * UpdateResult. It replaces each local table whose list came back, queues asset downloads and
 * syncs the database. On a full update for a user who already has data, it first asks whether to
 * wipe the local web pages and database. CheckClientUpdate builds a FileDownloadInfo that targets
 * the update folder when the reply carries a file URL and a positive length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Util;
using Util.IO;

using BribeRen.Model;

namespace BribeRen.Communication {
	public static partial class Communicator {

		////////////////////////////////////
		// Server-REST-API Communicator

		// Fetching update-data.

		public static void FetchDataUpdate(bool force, Action<UpdateResult> resultCallback, Func<bool> askUserForWipe) { FetchDataUpdate(Session.EmployeeNumber, Session.ApiKey, force, resultCallback, askUserForWipe); }
		public static void FetchDataUpdate(string employeeNumber, string apiKey, bool force, Action<UpdateResult> resultCallback, Func<bool> askUserForWipe) {
			var post = POST.Create()
				.Add("employee_number", employeeNumber).Add("api_key", apiKey);
			// The force flag is sent only when true, so a normal request omits the parameter.
			if (force) { post = post.Add("force", force.ToString()); }
			var url = ServerRestApi.GetUrlWith(ServerRestApi.Method.Fetch, post);
			WebPage.GetJSON(url, (result, originalResponse, statusCode, exception) => {
				// UnknownError is the fallback that stays unless a branch below replaces it.
				var updateResult = UpdateResult.UnknownError;
				if (exception != null) {
					exception.As<WebException>(e => { updateResult = UpdateResult.InternalError; });
				} else {
					try {
						// This starts as success; an "error" key in the reply, or an exception
						// while parsing or patching, replaces it.
						updateResult = UpdateResult.Successful;
						// Server error strings map as "not_authorized" to NotAuthorized and
						// "internal_error" to InternalError, and anything else to UnknownError.
						Func<string, UpdateResult> map = s => s.Equals("not_authorized") ? UpdateResult.NotAuthorized : s.Equals("internal_error") ? UpdateResult.InternalError : UpdateResult.UnknownError;
						result.DoIfGot("error", value => {
							updateResult = ParseError(value, UpdateResult.UnknownError, map);
						});
						if (updateResult == UpdateResult.Successful) {
							List<Category> categoriesToAdd = null;
							List<Product> productsToAdd = null;
							List<Item> itemsToAdd = null;
							List<Asset> assetsToAdd = null;
							// A missing key leaves the list null, and the patch then leaves that
							// table untouched; a present but empty list still clears the table.
							result.DoIfGot("categories", value => categoriesToAdd = Entity.ParseToList<Category>(value));
							result.DoIfGot("products", value => productsToAdd = Entity.ParseToList<Product>(value));
							result.DoIfGot("items", value => itemsToAdd = Entity.ParseToList<Item>(value));
							result.DoIfGot("assets", value => assetsToAdd = Entity.ParseToList<Asset>(value));
							// The patch is deferred so it runs only after the wipe decision. Each
							// present table is cleared before adding, so the reply replaces rather
							// than merges. Assets also have their files cleared and are queued for
							// download.
							var patch = new Action(() => {
								if (categoriesToAdd != null) {
									Database.CategoryTable.Clear();
									Database.CategoryTable.Add(categoriesToAdd);
								}
								if (productsToAdd != null) {
									Database.ProductTable.Clear();
									Database.ProductTable.Add(productsToAdd);
								}
								if (itemsToAdd != null) {
									Database.ItemTable.Clear();
									Database.ItemTable.Add(itemsToAdd);
								}
								if (assetsToAdd != null) {
									Database.AssetTable.Clear();
									Database.AssetTable.ClearFilesystem();
									Database.AssetTable.Add(assetsToAdd);
									ResourceController.Instance.AddAssetDownloads(assetsToAdd);
								}
								Database.Sync();
							});

							bool isInitialUpdate = !Session.HasUserData();
							bool isFullUpdate = result.GetOrDefault("is_full_update", false);
							Util.Log.WriteLine(string.Format("isInitialUpdate: {0}", isInitialUpdate));
							Util.Log.WriteLine(string.Format("isFullUpdate: {0}", isFullUpdate));
							// The user is asked only about a full update that arrives when they
							// already have data. With isInitialUpdate=false and isFullUpdate=true,
							// the user is asked; with isInitialUpdate=true, the patch runs
							// directly.
							bool checkForWipe = isInitialUpdate ? false : isFullUpdate;
							bool wiped = false;
							if (checkForWipe || wiped) {
								bool wipe = askUserForWipe();
								Util.Log.WriteLine(string.Format("wipe: {0}", wipe));
								if (wipe) {
									// A wipe clears the web pages and the whole database before
									// patching, so tables absent from the reply end up empty.
									FileSystem.DeleteDirectoryWithContents(Shared.Config.WebPagesFolderPath);
									Model.Database.Clear();
									patch();
								} else {
									// If the user declines, nothing is applied and Canceled is
									// reported.
									updateResult = UpdateResult.Canceled;
								}
							} else {
								patch();
							}
						}
					} catch (Exception e) {
						Util.Log.WriteLine(e);
						updateResult = UpdateResult.UnknownError;
					}
				}
				// The result is reported once, at the end of the response handler.
				resultCallback(updateResult);
			});
		}

		////////////////////////////////////
		// Client-REST-API Communicator

		public static void CheckClientUpdate(Action<ClientUpdateCheckResult, FileDownloadInfo?, bool> resultCallback) {
			// The request carries the client's version, release number and channel, with the
			// "daily" update folder type.
			var url = ClientRestApi.GetUrlWith(ClientRestApi.Method.CheckClientUpdate,
				POST.Create()
					.Add("client_update_folder_type", "daily")
					.Add("client_version_major", Client.VersionMajor).Add("client_version_minor", Client.VersionMinor)
					.Add("client_release_number", Client.ReleaseNumber).Add("client_channel", Client.Channel));
			WebPage.GetJSON(url, (result, originalResponse, statusCode, exception) => {
				var updateCheckResult = ClientUpdateCheckResult.UnknownError;
				FileDownloadInfo? fileDownloadInfo = null;
				if (exception != null) {
					exception.As<WebException>(e => { updateCheckResult = ClientUpdateCheckResult.InternalError; });
				} else {
					bool updateAvailable = result.GetOrDefault("update_available", false);
					updateCheckResult = ClientUpdateCheckResult.NoUpdateAvailable;
					if (updateAvailable) {
						string publicFileUrl = result.GetOrDefault("public_file_url", (string)null);
						long fileLength = result.GetOrDefault("file_length", (long)0);
						// Both a URL and a positive length are required; otherwise the result
						// stays NoUpdateAvailable and the gap is logged.
						if (!publicFileUrl.IsNullOrEmpty() && fileLength > 0) {
							updateCheckResult = ClientUpdateCheckResult.UpdateAvailable;
							// The destination is the update folder, created if missing, joined
							// with the file name taken from the URL.
							fileDownloadInfo = new FileDownloadInfo {
								Operation = FileDownloadInfo.OperationType.Update,
								SourcePath = publicFileUrl,
								SourceType = FileDownloadInfo.FileType.ClientUpdate,
								AbsoluteDestinationPath = Path.Combine(
									FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.UpdateFolderPath),
									Path.GetFileName(publicFileUrl)),
								Length = fileLength
							};
						} else {
							Util.Log.WriteLine("insufficient update-info");
						}
					}
				}
				// This flag is read whether or not an update was found.
				bool willWipeData = result.GetOrDefault("will_wipe_data", false);
				Func<string, ClientUpdateCheckResult> map = s => s.Equals("not_authorized") ? ClientUpdateCheckResult.NotAuthorized : s.Equals("internal_error") ? ClientUpdateCheckResult.InternalError : ClientUpdateCheckResult.UnknownError;
				// An "error" key overrides any earlier result, including UpdateAvailable, while
				// any fileDownloadInfo already built is still passed to the callback.
				result.DoIfGot("error", value => {
					updateCheckResult = ParseError(value, ClientUpdateCheckResult.UnknownError, map);
				});
				resultCallback(updateCheckResult, fileDownloadInfo, willWipeData);
			});
		}
	}

}
