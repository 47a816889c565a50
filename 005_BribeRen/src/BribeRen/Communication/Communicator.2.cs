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
using BribeRen.Parsing;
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

			public string HumanMessage()
			{
				var userMessage = UserMessage();
				if (userMessage == null)
					return null;
				else if (Shared.Config.CurrentAppEnvironment != Shared.AppEnvironment.Production)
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
			private string GetErrorValue(string key)
			{
				string value = null;

				if (key != null && error != null && error is Dictionary<string, object>)
				{
					value = ((Dictionary<string, object>)error).GetOrDefault(key);
				}
				return value;
			}
			
		}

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
		private static readonly Uri BestellfixProductGroupsUrl = new Uri ("ProduktGruppe" + "?includeFamilien=true&includeVarianten=true&includeUIDefs=true&includeKonfigs=true", UriKind.Relative);

		public static string[] BestellfixUpdateModules = Bestellfix.updateInfoKeys;
		
		public static void Update(Func<bool> askUserForWipe, Action<UpdateResult> resultCallback)
		{
			var urlString = string.Format ("{0}{1}", BaseUrlToClient, "/update");
			var payload = CreateJsonRequestContentWithEntries (loginRequired: true);
			payload ["use_zip"] = true;
			var postData = Json.Serialize (payload);
			BribeRen.Util.Log.WriteLine (string.Format ("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData (payload)), BribeRen.Util.Log.Debug);
			try {
				var request = CreateRequest (urlString, PostMethod, postData);
				SendJson (request, (result, originalResponse, statusCode, exception) => {
					if(statusCode == 200)
					{
						var responseData = (Dictionary<string, object>)result["data"];
						var deleteIds = (List<string>)responseData["deleted"];
						var assetsJsonObjects = (List<Dictionary<string, object>>)responseData["asset"];
						var pagesJsonObjects = (List<Dictionary<string, object>>)responseData["page"];
						foreach(var deleteId in deleteIds)
						{
							var entity = BribeRen.Model.Entity.getEntity(deleteId);
							if(entity != null)
							{
								DeleteFileReferencedByEntity(entity);
								BribeRen.Model.Database.DeleteEntity(entity.Id, entity.EntityType);
							}
						}

						BribeRen.Util.Log.WriteLine(string.Format("deleting , assets: {0}, pages: {1}, wiping: {2}, Session.InternetExplorerProductGuids {3}", assetsJsonObjects.Count, pagesJsonObjects.Count, Session.getWipeMediathekRequired().ToString(), string.Join(",",Session.InternetExplorerProductGuids)), BribeRen.Util.Log.Debug);
						BribeRen.Model.Database.UpdateDataWithUpdateResultValues(responseData, Session.getWipeMediathekRequired());
						var deleteAssets = BribeRen.Model.Asset.deletedAssets();
						var deleteAssetIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(deleteAssets, asset => asset.Id));
						BribeRen.Util.Log.WriteLine(string.Format("deleting {0} assets which are deprecated or dont match the products", deleteAssets.Count), BribeRen.Util.Log.Debug);
						BribeRen.Model.Database.DeleteEntities(deleteAssets);
						var deleteDataStr = Json.Serialize((object)deleteAssetIds);
						BribeRen.Util.Log.WriteLine(string.Format("delete data {0}",deleteDataStr), BribeRen.Util.Log.Debug);
						BribeRen.Util.Log.WriteLine(string.Format("delete data {0}",deleteDataStr), BribeRen.Util.Log.Debug);
						resultCallback(UpdateResult.Successful);
					}
					else if(statusCode == 406)
					{
						resultCallback(UpdateResult.McContentUpdateRequired);
					}
					else if (statusCode == 412)
					{
						if(askUserForWipe())
						{
							var wipePayload = CreateJsonRequestContentWithEntries(loginRequired: true, wipeMediathek: true);
							var wipePostDataJson = Json.Serialize(wipePayload);
							BribeRen.Util.Log.WriteLine(string.Format("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData(wipePayload)), BribeRen.Util.Log.Debug);
							var retryRequest = CreateRequest(urlString, PostMethod, wipePostDataJson);
							SendJson(retryRequest, (retryResult, retryOriginalResponse, retryStatusCode, retryException) => 
							{
								if(retryStatusCode == 200)
								{
									var responseData = (Dictionary<string, object>)retryResult["data"];
									BribeRen.Util.Log.WriteLine(string.Format("updating after wipe, assets: {0}, wiping: {1}, Session.InternetExplorerProductGuids {2}", ((List<Dictionary<string, object>>)responseData["asset"]).Count, Session.getWipeMediathekRequired().ToString(), string.Join(",",Session.InternetExplorerProductGuids)), BribeRen.Util.Log.Debug);
									BribeRen.Model.Database.UpdateDataWithUpdateResultValues(responseData, true);
									Session.setWipeMediathekRequired(false);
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
							}, loginRequired:true, backgroundMode:false);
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
				},
				loginRequired: false,
				backgroundMode: false);
			} catch (Exception exception) {
				BribeRen.Util.Log.WriteLine (exception, BribeRenErrorHandling.Level.Info);
				resultCallback(UpdateResult.ConnectionError);
			}
		}


		private static void DeleteFileWithName(string fileName)
		{
			string filePath = null;
			try
			{
				var baseFolder = Shared.Config.HtmlFolderPath;
				var path = Path.Combine(baseFolder, fileName);
				var file = new FileInfo (path);
				if (!IsInsideFolder(baseFolder, file.FullName)) {
					BribeRen.Util.Log.WriteLine(string.Format("file reference outside html folder: {0}", fileName), BribeRen.Util.Log.Debug);
				}
				else if (file.Exists) {
					filePath = file.FullName;
				}
			}
			catch(Exception e)
			{
				BribeRen.Util.Log.WriteLine (e, BribeRenErrorHandling.Level.Info);
			}

			if(filePath != null)
			{
				try
				{
					File.Delete(filePath);
				}
				catch(Exception e)
				{
					BribeRen.Util.Log.WriteLine (e, BribeRenErrorHandling.Level.Info);
					BribeRen.Util.Log.WriteLine(string.Format("could not delete file: {0}", fileName), BribeRen.Util.Log.Debug);
				}
			}
			else 
			{
				BribeRen.Util.Log.WriteLine(string.Format("file to delete not found: {0}", fileName), BribeRen.Util.Log.Debug);
			}
		}

		private static bool IsInsideFolder(string baseFolder, string fullPath)
		{
			var baseFullPath = string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(baseFolder);
			if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				baseFullPath += Path.DirectorySeparatorChar;
			}
			return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
		}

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
				BribeRen.Util.Log.WriteLine(string.Format("unexpected entity type: {0}", entity.GetType().ToString()), BribeRen.Util.Log.Debug);
			}
		}
		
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
			var urlString = string.Format ("{0}{1}?email={2}", GandalanBaseUrlToClient, "PasswortReset", Uri.EscapeDataString(user));
			BribeRen.Util.Log.WriteLine (string.Format("{0} {1}", urlString, GetMethod), BribeRen.Util.Log.Debug);
			try {
				var request = CreateBestellfixRequest (urlString, GetMethod, null);
				request.Timeout = BestellfixTimeout;
				SendRequest (request, (originalResponse, statusCode, exception) => 
				{
					var success = statusCode == 200;
					var userNotFound = statusCode == 404;
					var passwordResetResult = PasswordResetResult.UnknownError;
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
				loginRequired: true,
				backgroundMode: false);
			} catch (Exception exception) {
				BribeRen.Util.Log.WriteLine (exception, BribeRenErrorHandling.Level.Info);
				resultCallback(PasswordResetResult.ConnectionError);
			}
		}
		
		public static WebRequest GetMD5Checksum(Asset asset, Action<MD5ChecksumResult, Dictionary<string, object>> resultCallback)
		{
			var assetId = asset.Id.ToString();
			var urlString = string.Format ("{0}{1}{2}", BaseUrlToClient, AssetMD5Checksum, assetId);
			
			var payload = CreateJsonRequestContentWithEntries (loginRequired: false);
			
			payload.Add("md5_checksum", asset.MD5Checksum);
			var postData = Json.Serialize (payload);
			BribeRen.Util.Log.WriteLine (string.Format("{0} {1}: {2}", urlString, PostMethod, SerializedJsonRequestContentWithHiddenData(payload)), BribeRen.Util.Log.Debug);
			
			WebRequest result = null;
			try{
				result = CreateRequest (urlString, PostMethod, postData);
				result.Timeout = GeneralTimeout;
				SendJson(result, (responseResult, originalResponse, statusCode, exception) => {
					var checkResult = MD5ChecksumResult.UnknownError;
					
					var success = statusCode == 200;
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
						BribeRen.Util.Log.WriteLine (string.Format ("checking md5 checksum for asset {0} failed with exception: {1}", assetId, exception.ToString ()), BribeRen.Util.Log.Debug);
						checkResult = MD5ChecksumResult.InternalError;
					}
					else
					{
						checkResult = MD5ChecksumResult.UnknownError;
					}
					resultCallback(checkResult, responseResult);
				}, loginRequired: false,
				backgroundMode: false);
			} catch (Exception exception) {
				BribeRen.Util.Log.WriteLine (exception, BribeRenErrorHandling.Level.Info);
				resultCallback (MD5ChecksumResult.ConnectionError, null);
			}
			
			return result;
		}
		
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
		
		private static void dispatchExpertCheckUpdate(Action<LoginResult> resultCallback, LoginResult loginResult, string user, string password, string producerGuid)
		{
			ExpertCheckUpdate ((resultEnum) => {
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
					Util.Log.WriteLine(
						string.Format("ExpertCheckUpdate result: {0}", resultEnum), Util.Log.Debug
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

		public static void processBestellfixLoginResult(string originalResponse, Dictionary<string, dynamic> result)
		{
			result.DoIfGot ("Token", value => Session.BestellfixToken = value);
			result.DoIfGot ("Expires", value => Session.BestellfixTokenExpiryDate = value);

			if(originalResponse != null)
			{
				Database.SetGeneralValue(GeneralValue.Key.BestellfixLogin, originalResponse);
			}
		}
		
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
			var payload = CreateJsonRequestContentWithEntries (loginRequired: false);
			var postData = Json.Serialize (payload);
			BribeRen.Util.Log.WriteLine (string.Format ("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(payload)), BribeRen.Util.Log.Debug);
			try {
				var request = CreateRequest (url, PostMethod, postData);
				request.Timeout = GeneralTimeout;
				SendJson (request, (result, originalResponse, statusCode, exception) => 
				{
					if(statusCode == 200)
					{
						var productsJsonObjects = (List<Dictionary<string, object>>)result["guid_sync"];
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
				},
				loginRequired: false,
				backgroundMode: false);
			} catch (Exception exception) {
				BribeRen.Util.Log.WriteLine (exception, BribeRenErrorHandling.Level.Info);
				resultCallback (LoginResultStatus.ConnectionError);
			}
		}
		
		///\fn public static void CheckIfUpdateAvailable (Action<UpdateCheckResult> resultCallback)
		///\public
		public static void CheckIfUpdateAvailable (Action<UpdateCheckResult> resultCallback)
		{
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
			var loginPayload = CreateJsonRequestContentWithEntries(loginRequired: true);
			var lastRequestModuleEntries = createLastRequestModuleEntries();
			if(lastRequestModuleEntries.Count() > 0)
			{
				loginPayload.Add("modules", lastRequestModuleEntries);
			}
			var loginPostData = Json.Serialize(loginPayload);
			BribeRen.Util.Log.WriteLine (string.Format("{0} {1}: {2}", loginUrlString, PostMethod, SerializedJsonRequestContentWithHiddenData(loginPayload)), BribeRen.Util.Log.Debug);
			
			try {
				var request = Communicator.CreateRequest(loginUrlString, PostMethod, loginPostData);
				request.Timeout = GeneralTimeout;
				Communicator.SendJson(request, (loginResult, loginOriginalResponse, loginStatusCode, loginException) => {
					if(loginStatusCode == 200)
					{
						InjectFinalBestellfixHtml(() => {
							resultCallback(UpdateCheckResult.UpdateNotAvailable);
						});
					}
					else if (loginStatusCode == 426)
					{
						var loginStatus = MCLoginResultStatus.UnknownError;
						loginException.As<WebException>(e => loginStatus = MCLoginResultStatus.ConnectionError);
						loginOriginalResponse.Do(response => loginStatus = evaluateLoginResult(response));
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
				}, loginRequired: false,
				backgroundMode: false);
			}
			catch(Exception exception)
			{
				BribeRen.Util.Log.WriteLine(exception, BribeRenErrorHandling.Level.Info);
				resultCallback(UpdateCheckResult.ConnectionError);
			}
		}
		
		public static void AcknowledgeUpdateSuccessful(Action<UpdateSuccessfulAcknowledgementResult> resultCallback)
		{			
			var requestUrlString = string.Format("{0}{1}", BaseUrlToClient, "/update_successful");
			var requestPayload = CreateJsonRequestContentWithEntries(loginRequired: false);
			var requestPostData = Json.Serialize(requestPayload);
			BribeRen.Util.Log.WriteLine (string.Format("{0} {1}: {2}", requestUrlString, PostMethod, SerializedJsonRequestContentWithHiddenData(requestPayload)), BribeRen.Util.Log.Debug);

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
				},
				loginRequired: false,
				backgroundMode: false);
			}
			catch(Exception exception)
			{
				BribeRen.Util.Log.WriteLine(exception, BribeRenErrorHandling.Level.Info);
				resultCallback(UpdateSuccessfulAcknowledgementResult.ConnectionError);
			}
		}

	}
}
