/*
 * Sends JSON requests to the backend for content updates, password resets, asset checksum checks,
 * product GUID sync and update checks, and reports each outcome as a status enum passed to a
 * callback instead of a return value. Requests are built with CreateRequest or
 * CreateBestellfixRequest and sent through SendJson or SendRequest, whose callbacks branch on the
 * HTTP status code. Exceptions thrown while building or dispatching a request become
 * ConnectionError. ResetPassword and CheckIfUpdateAvailable refresh the backend URLs first and go
 * on only if that succeeds. After login, afterSuccessfulLogin chains a second login, a GUID sync
 * and an expert update check on the WPF dispatcher, with Session holding the token and flags
 * shared between these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using BribeRen.Model;
using Ionic.Zip;
using Ionic.Zlib;
using Ionic.Crc;
using Ionic.BZip2;
using Newtonsoft.Json;
using System.Security.Principal;
using Util;

namespace BribeRen.Communication
{
	// The general design concept is an async nested callback structure.
	// e.g. login request has a callback to request updates
	// request updates has a callback to save given json when it has been updated
	// and the login request result callback is called at the end
	public static partial class Communicator
	{

		/// <summary>
		/// Outcome of the login chain; loginResultStatus is overwritten step by step, and error
		/// holds the server's error object, which the accessors below read only when it is a
		/// Dictionary&lt;string, object&gt;.
		/// </summary>
		public class LoginResult
		{
			public LoginResultStatus loginResultStatus { get; set; }
			public List<BribeRen.Model.Producer> producers { get; set; } // optional
			public dynamic error { get; set; }
			public string producerGuid { get; set; }

			public bool wipeMediathek { get; set; }
			public bool wipeExpert { get; set; }
			public bool wipeBestellfix { get; set; }
			public bool wipeBestellfixOrders { get; set; }

			/// <summary>
			/// Returns null when the server sent no user_message, so callers can take null as
			/// nothing to show; outside Production the debug text is appended, e.g. "Login failed
			/// -- DEBUG: &lt;debug_message&gt;".
			/// </summary>
			public string HumanMessage()
			{
				var userMessage = UserMessage();
				if (userMessage == null)
					return null;
				else if (Shared.Config.CurrentAppEnvironment != Config.AppEnvironment.Production)
					return string.Format("{0} -- DEBUG: {1}", userMessage, DebugMessage());
				else
					return userMessage;
			}
			public  string ErrorCode()
			{
				return GetErrorValue("error_code");
			}
			public string UserMessage()
			{
				return GetErrorValue("user_message");
			}
			public string DebugMessage()
			{
				return GetErrorValue("debug_message");
			}
			public string Message()
			{
				return GetErrorValue("message");
			}
			/// <summary>
			/// Any other shape of error (null, a string, another collection type) yields null
			/// instead of throwing.
			/// </summary>
			private string GetErrorValue(string key)
			{
				string value = null;

				if (key != null && error != null && error is Dictionary<string, object>)
				{
					// dynamic and object are the same runtime type, so this cast succeeds whenever
					// the type check above passed.
					value = ((Dictionary<string, dynamic>)error).GetOrDefault(key);
				}
				return value;
			}
			
		}

		/// <summary>
		/// Relative URIs, so each must be combined with a base address before a request can use it.
		/// </summary>
		private static readonly Uri AGBConfirmationUrl = new Uri ("ZustimmungsInfo", UriKind.Relative);
		private static readonly Uri BestellfixCheckUpdateUrl = new Uri ("UpdateInfo", UriKind.Relative);
		private static readonly Uri BestellfixLoginUrl = new Uri ("Login/Authenticate", UriKind.Relative);
		private static readonly Uri BestellfixArticlesUrl = new Uri ("Artikel", UriKind.Relative);
		private static readonly Uri BestellfixValueListsUrl = new Uri ("WerteListe", UriKind.Relative);
		private static readonly Uri BestellfixColorShortNamesUrl = new Uri ("FarbKuerzel", UriKind.Relative);
		private static readonly Uri BestellfixColorGroupsUrl = new Uri ("FarbGruppen", UriKind.Relative);
		private static readonly Uri BestellfixColorsUrl = new Uri ("Farben", UriKind.Relative);
		private static readonly Uri BestellfixSurfaceUrl = new Uri ("Oberflaeche", UriKind.Relative);

		private static readonly Uri BestellfixCheckScriptsUrl = new Uri ("StaticFile", UriKind.Relative);
		private static readonly Uri BestellfixSettingsUrl = new Uri ("Settings", UriKind.Relative);
		/// <summary>
		/// The query flags are part of the relative URI itself, so every request built from it
		/// carries them.
		/// </summary>
		private static readonly Uri BestellfixProductGroupsUrl = new Uri ("ProduktGruppe" + "?includeFamilien=true&includeVarianten=true&includeUIDefs=true&includeKonfigs=true", UriKind.Relative);

		/// <summary>
		/// Arrays are reference types, so this field and Parsing.Bestellfix.updateInfoKeys share
		/// one array, and changing an element through either is seen by both.
		/// </summary>
		public static string[] BestellfixUpdateModules = Parsing.Bestellfix.updateInfoKeys;
		
		/// <summary>
		/// Posts to /update and reports the outcome: 200 applies deletions and new data, 406 means
		/// a content update is required, 412 asks the user whether to retry with a full wipe, and
		/// any other status maps to InternalError or UnknownError depending on whether an exception
		/// came back.
		/// </summary>
		public static void Update(Func<bool> askUserForWipe, Action<UpdateResult> resultCallback)
		{
			var urlString = string.Format ("{0}{1}", BaseUrlToClient, "/update");
			var payload = CreateJsonRequestContentWithEntries (lastUpdate: true);
			// Only this first request asks for zipped data; the wipe retry below builds a fresh
			// payload without this key.
			payload ["use_zip"] = true;
			var postData = Json.Serialize (payload);
			Log.WriteLine (string.Format ("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData (payload)));
			try {
				var request = CreateRequest (urlString, PostMethod, postData);
				SendJson (request, (result, originalResponse, statusCode, exception) => {
					if(statusCode == 200)
					{
						Dictionary<string, object> responseData = Json.ToDictionary(result["data"]);
						var deleteIds = Json.ToList<string>(responseData["deleted"]);
						var assetsJsonObjects = Json.ToList<Dictionary<string, object>>(responseData["asset"]);
						var pagesJsonObjects = Json.ToList<Dictionary<string, object>>(responseData["page"]);
						// IDs with no local entity are skipped. The file goes first, while the
						// entity and its FileReference can still be read, and the database row
						// after it.
						foreach(var deleteId in deleteIds)
						{
							var entity = BribeRen.Model.Entity.getEntity(deleteId);
							if(entity != null)
							{
								DeleteFileReferencedByEntity(entity);
								BribeRen.Model.Database.DeleteEntity(entity.Id, entity.EntityType);
							}
						}

						Log.WriteLine(string.Format("deleting , assets: {0}, pages: {1}, wiping: {2}", assetsJsonObjects.Count, pagesJsonObjects.Count, Session.wipeMediathek.ToString()));
						// Merges the new assets and pages, wiping first only if
						// Session.wipeMediathek is set.
						BribeRen.Model.Database.UpdateDataWithUpdateResultValues(responseData, Session.wipeMediathek);
						// After the merge, assets that deletedAssets reports are removed from the
						// database. Here only their rows are deleted, not their files.
						var deleteAssets = BribeRen.Model.Asset.deletedAssets();
						var deleteAssetIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(deleteAssets, asset => asset.Id));
						Log.WriteLine(string.Format("deleting {0} assets which are deprecated or dont match the products", deleteAssets.Count));
						BribeRen.Model.Database.DeleteEntities(deleteAssets);
						var deleteDataStr = Json.Serialize(deleteAssetIds);
						Log.WriteLine(string.Format("delete data {0}",deleteDataStr));
						Log.WriteLine(string.Format("delete data {0}",deleteDataStr));
						resultCallback(UpdateResult.Successful);
					}
					else if(statusCode == 406)
					{
						resultCallback(UpdateResult.McContentUpdateRequired);
					}
					else if (statusCode == 412)
					{
						// askUserForWipe runs inside the response callback; if it returns false,
						// no retry is sent and the result is Canceled.
						if(askUserForWipe())
						{
							var wipePayload = CreateJsonRequestContentWithEntries(lastUpdate: true);
							wipePayload[Parsing.WipeMediathek] = true;
							var wipePostDataJson = Json.Serialize(wipePayload);
							Log.WriteLine(string.Format("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData(wipePayload)));
							var retryRequest = CreateRequest(urlString, PostMethod, wipePostDataJson);
							SendJson(retryRequest, (retryResult, retryOriginalResponse, retryStatusCode, retryException) => 
							{
								if(retryStatusCode == 200)
								{
									Dictionary<string, object> responseData = Json.ToDictionary(retryResult["data"]);
									Log.WriteLine(string.Format("updating after wipe, assets: {0}, wiping: {1}", Json.ToList<Dictionary<string, object>>(responseData["asset"]).Count, Session.wipeMediathek.ToString()));
									// The wipe is forced to true here whatever the session flag
									// says. The flag is then cleared so that later updates do not
									// wipe again.
									BribeRen.Model.Database.UpdateDataWithUpdateResultValues(responseData, true);
									Session.wipeMediathek = false;
									resultCallback(UpdateResult.Successful);
								}
								else if(retryStatusCode == 406)
								{
									resultCallback(UpdateResult.McContentUpdateRequired);
								}
								else if(retryException != null)
								{
									resultCallback(UpdateResult.InternalError);
								}
								else
								{
									resultCallback(UpdateResult.UnknownError);
								}
							});
						}
						else
						{
							resultCallback(UpdateResult.Canceled);
						}
					}
					else if(exception != null)
					{
						resultCallback(UpdateResult.InternalError);
					}
					else
					{
						resultCallback(UpdateResult.UnknownError);
					}
				});
			} catch (Exception exception) {
				Log.WriteLine (exception);
				resultCallback(UpdateResult.ConnectionError);
			}
		}


		/// <summary>
		/// Resolves fileName against the HTML folder in one step and deletes it in a second. Each
		/// step has its own try, so a failure is logged and never thrown to the caller.
		/// </summary>
		private static void DeleteFileWithName(string fileName)
		{
			string filePath = null;
			try
			{
				var baseFolder = Shared.Config.HtmlFolderPath;
				var path = Path.Combine(baseFolder, fileName);
				var file = new FileInfo (path);
				// A name such as "../x" resolves outside the base folder and is refused; filePath
				// then stays null, so "not found" is logged as well.
				if (!IsInsideFolder(baseFolder, file.FullName)) {
					Log.WriteLine(string.Format("file reference outside html folder: {0}", fileName));
				}
				else if (file.Exists) {
					filePath = file.FullName;
				}
			}
			catch(Exception e)
			{
				Log.WriteLine (e);
			}

			if(filePath != null)
			{
				try
				{
					File.Delete(filePath);
				}
				catch(Exception e)
				{
					Log.WriteLine (e);
					Log.WriteLine(string.Format("could not delete file: {0}", fileName));
				}
			}
			else 
			{
				Log.WriteLine(string.Format("file to delete not found: {0}", fileName));
			}
		}

		/// <summary>
		/// Checks the path by prefix after making sure the base ends with a separator. For example,
		/// base "C:\data\html" becomes "C:\data\html\", so "C:\data\html2\a" does not match. The
		/// comparison ignores case, an empty base means the current directory, and fullPath must
		/// already be absolute.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string fullPath)
		{
			var baseFullPath = string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(baseFolder);
			if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				baseFullPath += Path.DirectorySeparatorChar;
			}
			return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Only Page and Asset carry a FileReference. A Page or Asset whose reference is null also
		/// falls into the "unexpected entity type" log, so no file is touched.
		/// </summary>
		private static void DeleteFileReferencedByEntity(Model.Entity entity)
		{
			var page = entity as Model.Page;
			var asset = entity as Model.Asset;
			var fileReference = page != null ? page.FileReference : (asset != null ? asset.FileReference : null);
			if(fileReference != null)
			{
				DeleteFileWithName(fileReference);
			}
			else
			{
				Log.WriteLine(string.Format("unexpected entity type: {0}", entity.GetType().ToString()));
			}
		}
		
		/// <summary>
		/// The reset request is sent only after getBackendURLs reports Successful; any other hub
		/// status becomes InternalError without sending a request.
		/// </summary>
		public static void ResetPassword(string user, Action<PasswordResetResult> resultCallback)
		{
			Action<HubResultStatus> updateBackendUrlsCallback = (HubResultStatus hubResultStatus) => 
			{ 
				if(hubResultStatus == HubResultStatus.Successful)
				{
					ExecuteResetPassword(user, resultCallback);
				}
				else
				{
					resultCallback(PasswordResetResult.InternalError);
				}
			};
			getBackendURLs(updateBackendUrlsCallback);
		}
		
		private static void ExecuteResetPassword(string user, Action<PasswordResetResult> resultCallback)
		{
			var urlString = string.Format ("{0}{1}?email={2}", TorberioBaseUrlToClient, "PasswortReset", Uri.EscapeDataString(user));
			Log.WriteLine (string.Format("{0} {1}", urlString, GetMethod));
			try {
				var request = CreateBestellfixRequest (urlString, GetMethod, null);
				request.Timeout = BestellfixTimeout;
				SendRequest (request, (originalResponse, statusCode, exception) => 
				{
					var success = statusCode == 200;
					var userNotFound = statusCode == 404;
					var passwordResetResult = PasswordResetResult.UnknownError;
					// When an exception is present the status code is ignored: the
					// As<WebException> handler sets InternalError, and if it does not run,
					// UnknownError stays.
					if(exception != null)
					{
						exception.As<WebException>(e => passwordResetResult = PasswordResetResult.InternalError);
					}
					else
					{
						if(success)
						{
							passwordResetResult = PasswordResetResult.Successful;
						}
						else if(userNotFound)
						{
							passwordResetResult = PasswordResetResult.UserNotFound;
						}
					}
					resultCallback(passwordResetResult);
				},
				catchNotFound: true);
			} catch (Exception exception) {
				Log.WriteLine (exception);
				resultCallback(PasswordResetResult.ConnectionError);
			}
		}
		
		/// <summary>
		/// Returns the request so the caller can keep hold of it; it is null if building the
		/// request threw. The callback gets the parsed response, or null on ConnectionError.
		/// </summary>
		public static WebRequest GetMD5Checksum(Asset asset, Action<MD5ChecksumResult, Dictionary<string, object>> resultCallback)
		{
			var assetId = asset.Id.ToString();
			var urlString = string.Format ("{0}{1}{2}", BaseUrlToClient, AssetMD5Checksum, assetId);
			
			var payload = CreateJsonRequestContentWithEntries (lastUpdate: false);
			
			payload.Add("md5_checksum", asset.MD5Checksum);
			var postData = Json.Serialize (payload);
			Log.WriteLine (string.Format("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData(payload)));
			
			WebRequest result = null;
			try{
				result = CreateRequest (urlString, PostMethod, postData);
				result.Timeout = GeneralTimeout;
				SendJson(result, (responseResult, originalResponse, statusCode, exception) => {
					var checkResult = MD5ChecksumResult.UnknownError;
					
					var success = statusCode == 200;
					// 406 from the checksum endpoint is reported as NotAcceptable, separate from
					// the other failures.
					var notAcceptable = statusCode == 406;
					
					if(success)
					{
						checkResult = MD5ChecksumResult.Successful;
					}
					else if(notAcceptable)
					{
						checkResult = MD5ChecksumResult.NotAcceptable;
					}
					else if(exception != null)
					{
						Log.WriteLine (string.Format ("checking md5 checksum for asset {0} failed with exception: {1}", assetId, exception.ToString ()));
						checkResult = MD5ChecksumResult.InternalError;
					}
					else
					{
						checkResult = MD5ChecksumResult.UnknownError;
					}
					resultCallback(checkResult, responseResult);
				});
			} catch (Exception exception) {
				Log.WriteLine (exception);
				resultCallback (MD5ChecksumResult.ConnectionError, null);
			}
			
			return result;
		}
		
		/// <summary>
		/// Second step of login. Each continuation is marshalled onto the UI thread with the
		/// synchronous Dispatcher.Invoke. On success it stores the token, syncs product GUIDs and
		/// then runs the expert update check. On failure it maps the result to a LoginResultStatus
		/// and ends the chain.
		/// </summary>
		private static void afterSuccessfulLogin(Action<LoginResult> resultCallback, LoginResult loginResult, string user, string password, string producerGuid)
		{
			BestellfixLogin ((bestellfixResultEnum, result, originalResponse) => { 
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
					if(bestellfixResultEnum == BestellfixLoginResult.Successful)
					{
						processBestellfixLoginResult (originalResponse, result);
						syncProductGuids(afterRequestProductGuidsLoginResult => {
								dispatchExpertCheckUpdate(resultCallback, afterRequestProductGuidsLoginResult, user, password, producerGuid);
						}, loginResult);
					}
					else
					{
						// Clears any error left by an earlier step, so HumanMessage and
						// UserMessage return null for this failure.
						loginResult.error = null;
						switch(bestellfixResultEnum)
						{
						case BestellfixLoginResult.ConnectionError:
							loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
							break;
						case BestellfixLoginResult.NotAuthorized:
							loginResult.loginResultStatus = LoginResultStatus.NotAuthorized;
							break;
						case BestellfixLoginResult.InternalError:
							loginResult.loginResultStatus = LoginResultStatus.InternalError;
							break;
						case BestellfixLoginResult.UnknownError:
						default:
							loginResult.loginResultStatus = LoginResultStatus.UnknownError;
							break;
						}
						resultCallback (loginResult);
					}
				}));
			}, user, password);
		}
		
		/// <summary>
		/// ConnectionError, InternalError and unknown values end the chain by calling
		/// resultCallback here. Both availability results record Session.ExpertUpdateAvailable and
		/// hand the same callback and loginResult on to dispatchBestellfixCheckUpdate.
		/// </summary>
		private static void dispatchExpertCheckUpdate(Action<LoginResult> resultCallback, LoginResult loginResult, string user, string password, string producerGuid)
		{
			ExpertCheckUpdate ((resultEnum) => {
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
					Util.Log.WriteLine(
						string.Format("ExpertCheckUpdate result: {0}", resultEnum)
					);
					if(resultEnum == ExpertUpdateResult.ConnectionError)
					{
						loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
						resultCallback (loginResult);
					}
					else if(resultEnum == ExpertUpdateResult.InternalError)
					{
						loginResult.loginResultStatus = LoginResultStatus.InternalError;
						resultCallback (loginResult);
					}
					else if(resultEnum == ExpertUpdateResult.NoUpdateAvailable)
					{
						Session.ExpertUpdateAvailable = false;
						// check gandalan bestellfix update
						dispatchBestellfixCheckUpdate(resultCallback, loginResult);
					}
					else if(resultEnum == ExpertUpdateResult.UpdateAvailable)
					{
						Session.ExpertUpdateAvailable = true;
						// check gandalan bestellfix update
						dispatchBestellfixCheckUpdate(resultCallback, loginResult);
					}						
					else
					{
						loginResult.loginResultStatus = LoginResultStatus.UnknownError;
						resultCallback (loginResult);
					}
				}));
			}, user, password, producerGuid);
		}

		/// <summary>
		/// Token and Expires are copied into Session only when they are present; the raw response
		/// is persisted as a general value only when it is not null.
		/// </summary>
		public static void processBestellfixLoginResult(string originalResponse, Dictionary<string, dynamic> result)
		{
			result.DoIfGot ("Token", value => Session.BestellfixToken = value);
			result.DoIfGot ("Expires", value => Session.BestellfixTokenExpiryDate = value);

			if(originalResponse != null)
			{
				Database.SetGeneralValue(GeneralValue.Key.BestellfixLogin, originalResponse);
			}
		}
		
		/// <summary>
		/// Skips the request when the login already succeeded and the database holds products with
		/// GUIDs. Otherwise the fetch status replaces loginResultStatus, so a successful fetch
		/// turns an earlier non-success status into Successful.
		/// </summary>
		private static void syncProductGuids(Action<LoginResult> afterRequestProductGuidsAction, LoginResult loginResult)
		{
            if (loginResult.loginResultStatus == LoginResultStatus.Successful && Database.getProductsWithGuidCount() > 0) {
		        afterRequestProductGuidsAction.Invoke (loginResult);
            }
            else {
		        getProductGuids((getProductGuidsResult) => {
		            loginResult.loginResultStatus = getProductGuidsResult;
		            afterRequestProductGuidsAction.Invoke (loginResult);
		        });
            }
		}
		
		private static void getProductGuids(Action<LoginResultStatus> resultCallback)
		{
			var url = string.Format ("{0}{1}", BaseUrlToClient, "/guid_sync");
			var payload = CreateJsonRequestContentWithEntries (lastUpdate: false);
			var postData = Json.Serialize (payload);
			Log.WriteLine (string.Format ("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(payload)));
			try {
				var request = CreateRequest (url, PostMethod, postData);
				request.Timeout = GeneralTimeout;
				SendJson (request, (result, originalResponse, statusCode, exception) => 
				{
					if(statusCode == 200)
					{
						// The guid_sync list is inserted into the database before Successful is
						// reported.
						List<Dictionary<string, object>> productsJsonObjects = Json.ToList<Dictionary<string, object>>(result["guid_sync"]);
						Database.InsertDatabaseProducts(productsJsonObjects);
						resultCallback(Communicator.LoginResultStatus.Successful);
					}
					else if(exception != null)
					{
						resultCallback(Communicator.LoginResultStatus.InternalError);
					}
					else
					{
						resultCallback(Communicator.LoginResultStatus.UnknownError);
					}
				});
			} catch (Exception exception) {
				Log.WriteLine (exception);
				resultCallback (LoginResultStatus.ConnectionError);
			}
		}
		
		///\fn public static void CheckIfUpdateAvailable (Action<UpdateCheckResult> resultCallback)
		///\public
		public static void CheckIfUpdateAvailable (Action<UpdateCheckResult> resultCallback)
		{
			// Same gate as ResetPassword: the check runs only once getBackendURLs succeeds; any
			// other hub status becomes InternalError.
			Action<HubResultStatus> updateBackendUrlsCallback = (HubResultStatus hubResultStatus) => 
			{ 
				if(hubResultStatus == HubResultStatus.Successful)
				{
					ExecuteCheckIfUpdateAvailable(resultCallback);
				}
				else
				{
					resultCallback(UpdateCheckResult.InternalError);
				}
			};
			getBackendURLs(updateBackendUrlsCallback);
		}

		public static void ExecuteCheckIfUpdateAvailable(Action<UpdateCheckResult> resultCallback)
		{
			var loginUrlString = string.Format("{0}{1}", BaseUrlToClient, "/login");
			var loginPayload = CreateJsonRequestContentWithEntries(lastUpdate: true);
			var lastRequestModuleEntries = createLastRequestModuleEntries();
			// The "modules" key is sent only when there are entries, so an empty list leaves it
			// out entirely.
			if(lastRequestModuleEntries.Count() > 0)
			{
				loginPayload.Add("modules", lastRequestModuleEntries);
			}
			var loginPostData = Json.Serialize(loginPayload);
			Log.WriteLine (string.Format("{0} {1}: {2}", loginUrlString, PostMethod, SerializedJsonRequestContentWithHiddenData(loginPayload)));
			
			try {
				var request = Communicator.CreateRequest(loginUrlString, PostMethod, loginPostData);
				request.Timeout = GeneralTimeout;
				Communicator.SendJson(request, (loginResult, loginOriginalResponse, loginStatusCode, loginException) => {
					if(loginStatusCode == 200)
					{
						// The result is reported only once InjectFinalBestellfixHtml calls back,
						// so the caller never sees it before that step has finished.
						InjectFinalBestellfixHtml(() => {
							// A response without update_available counts as false and gives
							// NoUpdateAvailable.
							resultCallback((bool)loginResult.GetOrDefault("update_available", false) ? UpdateCheckResult.UpdateAvailable : UpdateCheckResult.NoUpdateAvailable);
						});
					}
					else if (loginStatusCode == 426)
					{
						// The status starts as UnknownError, becomes ConnectionError for a
						// WebException, and is then overridden by the response body whenever there
						// is one. CustomError and the default case both map to InternalError, so
						// only ConnectionError gets its own result.
						var loginStatus = MCLoginResultStatus.UnknownError;
						loginException.As<WebException>(e => loginStatus = MCLoginResultStatus.ConnectionError);
						loginOriginalResponse.NullSafe(response => loginStatus = evaluateLoginResult(response));
                        switch(loginStatus)
                        {
						case Communicator.MCLoginResultStatus.CustomError:
                            resultCallback(Communicator.UpdateCheckResult.InternalError);
                            break;
                        case Communicator.MCLoginResultStatus.ConnectionError:
							resultCallback(UpdateCheckResult.ConnectionError);
							break;
						default:
							resultCallback(UpdateCheckResult.InternalError);
							break;
						}
					}
					else if (loginException != null)
					{
						resultCallback(UpdateCheckResult.InternalError);
					}
					else
					{
						resultCallback(UpdateCheckResult.UnknownError);
					}
				});
			}
			catch(Exception exception)
			{
				Log.WriteLine(exception);
				resultCallback(UpdateCheckResult.ConnectionError);
			}
		}

		/// <summary>CustomError when the server's answer carries an error, else UnknownError.</summary>
		private static MCLoginResultStatus evaluateLoginResult(string response)
		{
			var result = Json.Deserialize<Dictionary<string, object>>(response);
			// Only the presence of the error key matters; its value is not inspected.
			return result != null && result.ContainsKey(Parsing.ErrorKey) ? MCLoginResultStatus.CustomError : MCLoginResultStatus.UnknownError;
		}
		
		/// <summary>
		/// Tells the backend an update was applied. Only 200 counts as success; there is no retry
		/// and no change to local state.
		/// </summary>
		public static void AcknowledgeUpdateSuccessful(Action<UpdateSuccessfulAcknowledgementResult> resultCallback)
		{			
			var requestUrlString = string.Format("{0}{1}", BaseUrlToClient, "/update_successful");
			var requestPayload = CreateJsonRequestContentWithEntries(lastUpdate: false);
			var requestPostData = Json.Serialize(requestPayload);
			Log.WriteLine (string.Format("{0} {1}: {2}", requestUrlString, PostMethod, SerializedJsonRequestContentWithHiddenData(requestPayload)));

			try {
				var request = Communicator.CreateRequest(requestUrlString, PostMethod, requestPostData);
				request.Timeout = GeneralTimeout;
				Communicator.SendJson(request, (result, originalResponse, statusCode, exception) => {
					if(statusCode == 200)
					{
						resultCallback(UpdateSuccessfulAcknowledgementResult.Successful);
					}
					else if(exception != null)
					{
						resultCallback(UpdateSuccessfulAcknowledgementResult.InternalError);
					}
					else
					{
						resultCallback(UpdateSuccessfulAcknowledgementResult.UnknownError);
					}
				});
			}
			catch(Exception exception)
			{
				Log.WriteLine(exception);
				resultCallback(UpdateSuccessfulAcknowledgementResult.ConnectionError);
			}
		}

	}
}
