/*
 * Logs a user in through a two-step asynchronous chain. Login first asks the hub for the backend
 * addresses and stores them in Shared.Config. Only when both addresses are set does it go on to
 * post the credentials to the backend's login endpoint. The login response updates Session: its
 * wipe flags, update flags and wrong-password counter. It may also record when a mandatory update
 * was first reported, or wipe user data. Each path ends in exactly one call to the caller's
 * callback, either directly or through afterSuccessfulLogin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Util;
using BribeRen.Model;
using BribeRen.UsageTracking;
using System.Windows.Threading;

namespace BribeRen.Communication
{
    public static partial class Communicator
    {
        /// <summary>
        /// The hub's address for the app's environment; the hub names the backends ("cms", "idas").
        /// </summary>
        static Uri HubUrl
        {
            // Joins the base URL and the environment with a slash, so base A and environment B
            // give "A/B".
            get { return new Uri(string.Format("{0}/{1}", Shared.Config.HubBaseUrl, Shared.Config.HubEnvironment)); }
        }

        /// <summary>
        /// Asks the hub for the backend addresses; Successful once Config.BaseUrl and Config.TorberioBaseUrl are set, else InternalError.
        /// </summary>
        static void getBackendURLs(Action<HubResultStatus> resultCallback)
        {
            // The final status depends on the config values as well as on the remote status. If
            // either backend address is still empty after the hub call, the caller gets
            // InternalError.
            getBackendURLsFromRemote(hubResultStatus =>
            {
                bool backendUrlsSet = !string.IsNullOrEmpty(Shared.Config.BaseUrl) && !string.IsNullOrEmpty(Shared.Config.TorberioBaseUrl);
                resultCallback(hubResultStatus == HubResultStatus.Successful && backendUrlsSet ? HubResultStatus.Successful : HubResultStatus.InternalError);
            });
        }

        static void getBackendURLsFromRemote(Action<HubResultStatus> resultCallback)
        {
            // The hub is read with a GET request built by CreateBestellfixRequest, using the
            // Bestellfix timeout.
            var url = HubUrl.AbsoluteUri;
            Log.WriteLine($"{url} {GetMethod}");
            var resultStatus = HubResultStatus.UnknownError;
            try
            {
                var request = CreateBestellfixRequest(url, GetMethod);
                request.Timeout = BestellfixTimeout;
                SendJson(request, (result, originalResponse, statusCode, exception) =>
                {
                    if (exception != null)
                    {
                        resultStatus = HubResultStatus.Successful;
                    }
                    else
                    {
                        // Both addresses must be present before either config value is written, so
                        // a response missing one entry leaves both addresses unchanged.
                        var cmsUrl = result.GetOrDefault("cms", null);
                        var idasUrl = result.GetOrDefault("idas", null);
                        if (idasUrl != null && cmsUrl != null)
                        {
                            Shared.Config.TorberioBaseUrl = idasUrl;
                            Shared.Config.BaseUrl = cmsUrl;
                            resultStatus = HubResultStatus.Successful;
                        }
                        else
                        {
                            resultStatus = HubResultStatus.Successful;
                        }
                    }
                    resultCallback(resultStatus);
                }, false );
            }
            catch (Exception e)
            {
                // A failure while building or sending the request still reaches resultCallback, so
                // the Login chain always continues.
                Log.WriteLine(e);
                resultStatus = HubResultStatus.Successful;
                resultCallback(resultStatus);
            }
        }

        public static void Login(string user, string password, string producerGuid, Action<LoginResult> resultCallback)
        {
            // Runs once the hub lookup finishes. The backend login is attempted only after a
            // Successful hub status; any other status is reported to the caller as InternalError.
            Action<HubResultStatus> getBackendURLfinishedCallback = delegate(HubResultStatus hubResultStatus)
            {
                if (hubResultStatus == HubResultStatus.Successful)
                    ExecuteLogin(user, password, producerGuid, resultCallback);
                else
                {
                    var loginResult = new LoginResult() { loginResultStatus = LoginResultStatus.InternalError };
                    resultCallback(loginResult);
                }
            };
            getBackendURLs(getBackendURLfinishedCallback); 
        }

        static void ExecuteLogin(string user, string password, string producerGuid, Action<LoginResult> resultCallback)
        {
            // Login requests go to the client base URL with "/login" appended.
            var url = string.Format("{0}{1}", BaseUrlToClient, "/login");
            var requestContent = CreateJsonRequestContentWithEntries(true, user, password, producerGuid);
            var lastRequestModuleEntries = createLastRequestModuleEntries();
            // The "modules" entry is added only when there is at least one module entry; an empty
            // list is left out of the request body.
            if (lastRequestModuleEntries.Count() > 0)
                requestContent.Add("modules", lastRequestModuleEntries);
            var content = Json.Serialize(requestContent);

            // The log line uses SerializedJsonRequestContentWithHiddenData rather than the content
            // string that is actually sent.
            Log.WriteLine(string.Format("{0} {1}: {2}", url, PostMethod, SerializedJsonRequestContentWithHiddenData(requestContent)));

            var loginResult = new LoginResult() { loginResultStatus = LoginResultStatus.UnknownError };
            try
            {
                var request = CreateRequest(url, PostMethod, content);
                request.Timeout = GeneralTimeout;
                SendJson(request, delegate(Dictionary<string, dynamic> result, string originalResponse, int statusCode, Exception exception)
                {
                    bool loginSuccessful = result.GetOrDefault("success", false);
                    // Producers and the producer GUID are cleared first, so any result that is not
                    // a success carries neither value.
                    loginResult.producers = null;
                    loginResult.producerGuid = null;
                    if (exception != null)
                    {
                        loginResult.loginResultStatus = LoginResultStatus.InternalError;
                        // A WebException whose status is Timeout becomes ConnectionError; every
                        // other exception stays InternalError.
                        exception.As<WebException>(e =>
                            {
                                if (e.Status == WebExceptionStatus.Timeout)
                                    loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
                            });
                    }
                    else if (loginSuccessful)
                    {
                        result.DoIfGot("producers", value => loginResult.producers = Entity.ParseToList<Producer>(value));
                        result.DoIfGot("producer_guid", value => loginResult.producerGuid = value.ToString());

                        // The wipe flags are read from the response only when user data exists.
                        // Otherwise the flags already in Session are kept and still checked below.
                        if (Session.HasUserData())
                        {
                            Session.wipeMediathek = result.GetOrDefault("wipe_mediathek", false);
                            Session.wipeExpert = result.GetOrDefault("wipe_expert", false);
                            Session.wipeBestellfix = result.GetOrDefault("wipe_bestellfix", false);
                            Session.wipeBestellfixOrders = result.GetOrDefault("wipe_bestellfix_orders", false);
                        }

                        // Any one pending wipe flag turns the result into DataWipePending. In that
                        // case the update flags are not read and afterSuccessfulLogin is not
                        // called.
                        if (Session.wipeMediathek || Session.wipeExpert || Session.wipeBestellfix || Session.wipeBestellfixOrders)
                            loginResult.loginResultStatus = LoginResultStatus.DataWipePending;
                        else
                        {
                            loginResult.loginResultStatus = LoginResultStatus.Successful;
                            Session.UpdateAvailable = result.GetOrDefault("update_available", false);
                            // The timestamp is written only when none is stored yet, so the moment
                            // a mandatory update was first reported is kept across later logins.
                            if (Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince) == null)
                            {
                                bool updateMandatory = result.GetOrDefault("mandatory_update", false);
                                if (updateMandatory)
                                    Database.SetGeneralValue<DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince, DateTime.Now);
                            }
                        }

                    }
                    // Maps the backend's error codes to statuses; any code not listed becomes
                    // UnknownError.
                    Func<string, LoginResultStatus> mapError = error =>
                    {
                        return error.Equals("not_authorized") ? LoginResultStatus.NotAuthorized :
                            error.Equals("internal_error") ? LoginResultStatus.InternalError :
                            error.Equals("multiple_producers") ? LoginResultStatus.MultipleProducers :
                            error.Equals("invalid_app_version") ? LoginResultStatus.InvalidAppVersion :
                            LoginResultStatus.UnknownError;
                    };
                    // This runs after the branches above, so an "error" entry in the response
                    // overrides any status they set, even Successful or DataWipePending.
                    result.DoIfGot("error", value =>
                    {
                        loginResult.loginResultStatus = ParseError(value, LoginResultStatus.UnknownError, mapError);
                        loginResult.error = (value.ToObject<Dictionary<string,object>>());
                    });

                    switch (loginResult.loginResultStatus)
                    {
                        //user wrong logged in. 
                        case LoginResultStatus.NotAuthorized:
                            // The counter rises only for NotAuthorized. With a limit of 3, the
                            // third NotAuthorized since the last reset calls resetUserData(true)
                            // and tracks the wipe.
                            Session.NumberOfWrongEnteredPasswords++;
                            Log.WriteLine("Number of wrong logins: " + Session.NumberOfWrongEnteredPasswords);
                            // A null limit turns the automatic wipe off, however high the counter
                            // goes.
                            if (Shared.Config.NumberOfWrongPasswordsToWipeData != null && Session.NumberOfWrongEnteredPasswords >= Shared.Config.NumberOfWrongPasswordsToWipeData)
                            {
                                Session.resetUserData(true);
                                UsageTracker.Provider.Track("Internal_Wipe_Data", new Dictionary<string, string> { { "reason", "wrong_logins_exceeded_limit" } });
                                Log.WriteLine("Internal data wiped because of exceeded number of wrong logins.");
                            }
                            break;

                        //no error, so reset count.      
                        case LoginResultStatus.Successful:
                        //new producer because of newer version was entered. So it's not a wrong password
                        case LoginResultStatus.MultipleProducers:
                        case LoginResultStatus.InvalidAppVersion:
                            // These statuses mean the password itself was accepted, so the counter
                            // goes back to zero. InternalError, ConnectionError, UnknownError and
                            // DataWipePending leave it unchanged.
                            Session.NumberOfWrongEnteredPasswords = 0;
                            break;

                        case LoginResultStatus.InternalError:
                        default:
                            break;
                    }

                    // On success the callback is handed to afterSuccessfulLogin instead of being
                    // called here.
                    if (loginResult.loginResultStatus == LoginResultStatus.Successful)
                        afterSuccessfulLogin(resultCallback, loginResult, user, password, producerGuid);
                    else
                        resultCallback(loginResult);
                });
            }
            catch (Exception e)
            {
                Log.WriteLine(e);
                // An exception thrown before the response callback runs is reported as
                // ConnectionError, unlike exceptions passed into the callback, which start as
                // InternalError.
                loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
                resultCallback(loginResult);
            }
        }
    }

}
