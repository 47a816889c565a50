using System;
using System.Collections.Generic;
using System.Linq;
using Util;
using BribeRen;
using BribeRen.Communication;
using BribeRen.Model;
using BribeRen.UI;
using System.Net;
using System.Globalization;

namespace Prinotor.Bestellfix
{
    /// <summary>
    /// Handles requests from browser context by BestellfixNativeRequestDispatcher.
    /// </summary>
    public static class BestellfixNativeCommunicator
    {
        /// <summary>
        /// Requests the creation of the print pdf file on the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void RequestPrintPdf(string url, string token, Action<BestellfixNativeRequestResult> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "POST"));
            try
            {
                var request = Communicator.CreateBestellfixRequest(url, "POST", "");
                request.Timeout = Communicator.BestellfixTimeout; //1.5 Minutes, the EldavexListener may hangs up for a while

                // Send the request and register callbacks.
                Communicator.SendJson(
                    request,
                    (result, originalResponse, statusCode, exception) =>
                    {
                        // Only 200 counts as success. Any other status, including other 2xx codes,
                        // leaves UnknownError.
                        bool successful = (statusCode == 200);

                        // Invoke the proxies syncVA callback
                        var requestPrintPdfResult = BestellfixNativeRequestResult.UnknownError;

                        if (exception != null)
                        {
                            // InternalError is set only inside this callback. Otherwise the result
                            // stays UnknownError.
                            exception.As<WebException>(e => { requestPrintPdfResult = BestellfixNativeRequestResult.InternalError; });
                        }
                        else 
                        {
                            if (successful)
                            {
                                requestPrintPdfResult = BestellfixNativeRequestResult.Successful;
                            }
                        }
                        // Each path through this handler calls the callback exactly once.
                        callbackAction(requestPrintPdfResult);
                    },
                    false, false); // Do not queue this request, do not auto-fix the request header.
            }
            catch (Exception e)
            {
                Log.WriteLine(e);
                callbackAction(BestellfixNativeRequestResult.ConnectionError);
            }
        }

        /// <summary>
        /// Download the print pdf file
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void DownloadPrintPdf(string url, string token, string targetFile, Action<BestellfixNativeRequestResult> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "GET"));
            int tries = 15;
            int i = 0;
            Action downloadPdfAction = null;
            // The variable is declared as null first so that the lambda can call itself for a
            // retry. The counter i is captured and shared by every attempt.
            downloadPdfAction = new Action(() =>
                {
                    try
                    {
                        var request = Communicator.CreateBestellfixRequest(url, "GET", null);
                        request.Timeout = Communicator.GeneralTimeout; //1 day Timeout

                        Communicator.SendFileRequest(request, targetFile, 2000, null,
                            (fileDownloadResult, exception) =>
                            {
                                BestellfixNativeRequestResult printExportNativeRequestResult = BestellfixNativeRequestResult.UnknownError;

                                if (exception != null)
                                {
                                    Log.WriteLine(string.Format("print request failed with exception: {0}", exception.ToString()));
                                    printExportNativeRequestResult = BestellfixNativeRequestResult.InternalError;
                                }
                                else
                                {
                                    // Any download result other than Successful, without an
                                    // exception, maps to NotFound and is retried.
                                    if (fileDownloadResult == BribeRen.Communication.WebExtensions.FileDownloadResult.Successful)
                                    {
                                        printExportNativeRequestResult = BestellfixNativeRequestResult.Successful;
                                    }
                                    else
                                    {
                                        printExportNativeRequestResult = BestellfixNativeRequestResult.NotFound;
                                    }
                                }

                                if (printExportNativeRequestResult == BestellfixNativeRequestResult.Successful)
                                {
                                    // Setting the counter to its limit keeps a late failure from
                                    // counting toward a retry after success.
                                    i = tries;
                                    callbackAction(printExportNativeRequestResult);
                                }
                                else
                                {
                                    // Each failed attempt retries right away, from inside the
                                    // previous attempt's callback. After 15 failures in a row the
                                    // caller gets a single ConnectionError, never NotFound or
                                    // InternalError. Once one attempt succeeds, the callback is
                                    // not called again.
                                    i++;
                                    if (i == tries)
                                    {
                                        callbackAction(BestellfixNativeRequestResult.ConnectionError);
                                    }
                                    else
                                    {
                                        downloadPdfAction();
                                    }
                                }
                            });

                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(e);
                        callbackAction(BestellfixNativeRequestResult.ConnectionError);
                    }
                });
            downloadPdfAction();
        }

        /// <summary>
        /// Requests the process list from the server and passes the response to the caller.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void syncProcesses(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "GET"));
            try
            {
                var request = Communicator.CreateBestellfixRequest(url, "GET", null);
                request.Timeout = Communicator.BestellfixTimeout; //1.5 Minutes, the EldavexListener may hangs up for a while

                // Send the request and register callbacks.
                Communicator.SendRequest(
                    request,
                    (originalResponse, statusCode, exception) =>
                    {
                        // Invoke the proxies syncVA callback
                        var syncRequestResult = BestellfixNativeRequestResult.UnknownError;

                        if (exception != null)
                        {
                            exception.As<WebException>(e => { syncRequestResult = BestellfixNativeRequestResult.InternalError; });
                        }
                        else if (statusCode == 200)
                        {
                            syncRequestResult = BestellfixNativeRequestResult.Successful;
                        }

                        // The raw response and status are passed on whatever the result, so the
                        // caller can inspect a failed response too.
                        callbackAction(syncRequestResult, originalResponse, statusCode);
                    },
                    false, false); // Do not queue this request, do not auto-fix the request header.
            }
            catch (Exception e)
            {
                Log.WriteLine(e);
                // With no response, the callback gets a null body and a status of 500, so callers
                // that read the status still get a number.
                callbackAction(BestellfixNativeRequestResult.ConnectionError, null, 500);
            }
        }

        /// <summary>
        /// Sends an order request to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void order(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "", callbackAction);
        }

        /// <summary>
        /// Sends an order cancellation request to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void orderCancel(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "{}", callbackAction);
        }

        /// <summary>
        /// Sends a request for a custom color price calculation to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void orderRequestCustomColorPriceCalculation(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "{}", callbackAction);
        }

        /// <summary>
        /// Sends a process archive request to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void processArchive(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "{}", callbackAction);
        }

        /// <summary>
        /// Sends a process copy request to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void processCopy(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "{}", callbackAction);
        }

        /// <summary>
        /// Sends a request to change the order type to the server.
        /// </summary>
        /// <param name="url">Request url</param>
        internal static void changeOrderType(string url, string token, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            Log.WriteLine(string.Format("{0} {1}", url, "PUT"));

            // Send the request and register callbacks.
            sendRequestWithoutResponse(url, "{}", callbackAction);
        }

        /// <summary>
        /// Shows the login window to renew the token and reports the login result to the caller.
        /// </summary>
        /// <param name="callbackAction">Invoked with the result of the login.</param>
        internal static bool requestRenewToken(Action<BestellfixNativeRequestResult> callbackAction)
        {
            Action<BribeRen.Communication.Communicator.LoginResultStatus> renewTokenCompletionHandler = (loginResultStatus) =>
                {
                    if (loginResultStatus == Communicator.LoginResultStatus.Successful)
                    {
                        callbackAction(BestellfixNativeRequestResult.Successful);
                    }
                    else
                    {
                        // The caller is told of the failure before the user is logged off. A
                        // connection error keeps the session, so a network outage does not force a
                        // new login.
                        callbackAction(BestellfixNativeRequestResult.UnknownError);

                        //Log the user off
                        if (loginResultStatus != Communicator.LoginResultStatus.ConnectionError)
                        {
                            Session.LoggedIn = false;

                            // This is a second login window with no completion handler, shown
                            // after the session is cleared.
                            MainWindow.Instance.ShowLoginWindow(false, true, null);
                        }
                    }
                };

            try
            {
                // True only means the login window was shown. The login result arrives later
                // through the completion handler.
                MainWindow.Instance.ShowLoginWindow(true, false, renewTokenCompletionHandler);
                return true;

            }
            catch (Exception e)
            {
                Log.WriteLine(string.Format("failed to renew token: {0}", e.Message));
                return false;
            }
        }

        internal static bool requestDataBackup(string userEmail, Action<BestellfixNativeRequestResult, string> callbackAction)
        {
            Action<Communicator.DataBackupResult, string> custDataRequestHandler = (result, statusMessage) =>
            {
                if (result == Communicator.DataBackupResult.Successful)
                {
                    callbackAction(BestellfixNativeRequestResult.Successful, "");
                }
                else
                {
                    string message;
                    // A status message from the backup call takes precedence over the localized
                    // text chosen from the result.
                    if (statusMessage != null)
                    {
                        message = statusMessage;
                    }
                    else
                    {
                        switch(result)
                        {
                            case Communicator.DataBackupResult.UserNotFound:
                                message = StringLocalization.Localized("UserNotFoundErrorMessage");
                            break;

                            case Communicator.DataBackupResult.AlreadyInProgress:
                                // The localized text is used as a format string, with the user's
                                // email as {0}.
                                message = String.Format(StringLocalization.Localized("AlreadyInProgressErrorMessage"), userEmail);
                            break;

                            case Communicator.DataBackupResult.InternalError:
                                message = StringLocalization.Localized("InternalErrorMessage");
                            break;

                            case Communicator.DataBackupResult.ConnectionError:
                                message = StringLocalization.Localized("ConnectionErrorMessage");
                            break;

                            default:
                                message = StringLocalization.Localized("UnknownErrorMessage");
                            break;
                        }
                    }

                    // Every backup failure reaches the caller as NotFound. The message text is the
                    // only thing that tells the failures apart.
                    callbackAction(BestellfixNativeRequestResult.NotFound, message);
                }
            };

            // Always returns true. Success or failure is reported only through the callback.
            Communicator.BackupData(userEmail, custDataRequestHandler);
            return true;
        }

        /// <summary>
        /// This is the shared PUT path for the order and process actions. The result mapping is the
        /// same as in syncProcesses.
        /// </summary>
        private static void sendRequestWithoutResponse(string url, string content, Action<BestellfixNativeRequestResult, string, int> callbackAction)
        {
            try
            {
                var request = Communicator.CreateBestellfixRequest(url, "PUT", content);
                request.Timeout = Communicator.BestellfixTimeout; //1.5 Minutes, the EldavexListener may hangs up for a while

                // Send the request and register callbacks.
                Communicator.SendRequest(
                    request,
                    (originalResponse, statusCode, exception) =>
                    {
                        // Invoke the proxies syncVA callback
                        var syncRequestResult = BestellfixNativeRequestResult.UnknownError;

                        if (exception != null)
                        {
                            exception.As<WebException>(e => { syncRequestResult = BestellfixNativeRequestResult.InternalError; });
                        }
                        else if (statusCode == 200)
                        {
                            syncRequestResult = BestellfixNativeRequestResult.Successful;
                        }

                        callbackAction(syncRequestResult, originalResponse, statusCode);
                    },
                    false, false); // Do not queue this request, do not auto-fix the request header.
            }
            catch (Exception e)
            {
                Log.WriteLine(e);
                // Like syncProcesses, a throw before sending gives a null body and status 500.
                callbackAction(BestellfixNativeRequestResult.ConnectionError, null, 500);
            }
        }
    }

    /// <summary>
    /// Provides safe access to the appropriate database functions
    /// </summary>
    internal class DatabaseAdapter
    {
        /// <summary>
        /// Provides insert of a database entry exclusively for websocket calls from within the browser context.
        /// </summary>
        /// <param name="orderListItemJson">Order list json data</param>
        internal static bool InsertOrderListData(Awesomium.Core.JSValue orderListItemJson)
        {
            BribeRen.Model.OrderListItem orderListItem;
            bool parseSuccessful = parseOrderListItem(orderListItemJson, out orderListItem);

            if (parseSuccessful == false)
            {
                return false;
            }

            // This calls the private overload, which inserts without checking for an existing
            // entry.
            return InsertOrderListData(orderListItem);
        }

        /// <summary>
        /// Provides an update of a database entry exclusively for websocket calls from within the browser context.
        /// </summary>
        /// <param name="orderListItemJson">Order list json data</param>
        internal static bool UpdateOrderListData(Awesomium.Core.JSValue orderListItemJson)
        {
            BribeRen.Model.OrderListItem orderListItem;
            bool parseSuccessful = parseOrderListItem(orderListItemJson, out orderListItem);

            if (parseSuccessful == false)
            {
                return false;
            }

            //------------------------------------------------
            // check of existing entry (insert or replace is a substitute for that)
            // the existing is not evaluated and therefore simple check in the database if entry exists...
            //------------------------------------------------
            if (BribeRen.Model.Database.OrderListItemExistByGuid<BribeRen.Model.OrderListItem>(orderListItem.VorgangGuid) == false)
            {
                return false;
            }
            return BribeRen.Model.Database.insertOrReplaceOrderListItem(orderListItem);
        }

        /// <summary>
        /// Provides insert or update of a database entry exclusively for websocket calls from within the browser context.
        /// </summary>
        /// <param name="orderListItemJson">Order list json data</param>
        internal static bool insertUpdateOrderListData(Awesomium.Core.JSValue orderListItemJson)
        {
            // Only string values are accepted. Other JS values are rejected before parsing, even
            // though parseOrderListItem would stringify them.
            if (orderListItemJson.IsString == false)
            {
                return false;
            }

            BribeRen.Model.OrderListItem orderListItem;
            bool parseSuccessful = parseOrderListItem(orderListItemJson, out orderListItem);

            if (parseSuccessful == false)
            {
                return false;
            }

            return BribeRen.Model.Database.insertOrReplaceOrderListItem(orderListItem);
        }

        /// <summary>
        /// Provides delete a database entry exclusively for websocket calls from within the browser context.
        /// </summary>
        /// <param name="vorgangGuidJson">Order list json key data</param>
        internal static bool deleteOrderListData(Awesomium.Core.JSValue vorgangGuidJson)
        {
            if (vorgangGuidJson.IsString == false)
            {
                return false;
            }

            string orderListItemJsonString = vorgangGuidJson.ToString();
            // The string holds a JSON object. Only its VorgangGuid property is used for the
            // delete.
            var orderListJObject = BribeRen.Json.Deserialize<Newtonsoft.Json.Linq.JObject>(orderListItemJsonString);

            var vorgangGuid = orderListJObject.Property("VorgangGuid").Value.ToString();
            if (vorgangGuid == null)
            {
                return false;
            }

            return BribeRen.Model.Database.DeleteOrderListItem<BribeRen.Model.OrderListItem>(vorgangGuid);
        }

        /// <summary>
        /// Provides selection of all database order list entries exclusively for websocket calls from within the browser context.
        /// </summary>
        internal static string getOrderListData()
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject processes = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JArray processes_sorted = new Newtonsoft.Json.Linq.JArray();

            var orderListItems = BribeRen.Model.Database.GetOrderListItemsSorted<BribeRen.Model.OrderListItem>();
            foreach (BribeRen.Model.OrderListItem item in orderListItems)
            {
                Newtonsoft.Json.Linq.JObject obj = item.ToJson();
                if (obj != null)
                {
                    // The result has the shape
                    // {"processes":{"<guid>":{...}},"processes_sorted":[{...}]}. The array keeps
                    // the database's sort order and the object gives lookup by guid. JObject.Add
                    // throws if the same VorgangGuid is added twice. Items whose ToJson returns
                    // null are left out of both.
                    processes.Add(item.VorgangGuid, obj);
                    processes_sorted.Add(obj);
                }
            }
            result.Add("processes", processes);
            result.Add("processes_sorted", processes_sorted);
            return result.ToString();
        }


        ////////////////////////////////////////////////////////////////////////////////
        // internal private helper
        ////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Databse insert of a list item, exclusively for databaseAdapter
        /// </summary>
        /// <param name="orderListItem">OrderListItem to insert</param>
        private static bool InsertOrderListData(BribeRen.Model.OrderListItem orderListItem)
        {
            return BribeRen.Model.Database.insertOrderListItem(orderListItem);
        }

        private static bool parseOrderListItem(Awesomium.Core.JSValue orderListItemJson, out BribeRen.Model.OrderListItem orderListItem)
        {
            orderListItem = null;
            try
            {
                string orderListItemJsonString = orderListItemJson.ToString();
                // DateParseHandling.None keeps AenderungsDatum as the exact text that was sent.
                // Without it, Json.NET turns ISO date strings into DateTime, and ToString would
                // write them back in a culture-dependent format.
                var orderListJObject = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(orderListItemJsonString, new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });

                // If VorgangGuid or AenderungsDatum is missing, Property returns null and the
                // access throws. The catch below turns that into false, with the out value left
                // null. Vorgang stores the whole raw JSON string, not only the two extracted
                // fields.
                orderListItem = new BribeRen.Model.OrderListItem
                {
                    VorgangGuid = orderListJObject.Property("VorgangGuid").Value.ToString(),
                    AenderungsDatum = orderListJObject.Property("AenderungsDatum").Value.ToString(),
                    Vorgang = orderListItemJsonString
                };
            }
            catch (Exception e)
            {
                Util.Log.WriteLine(string.Format("Failed to parse Order List item with params {0}. Exception: {1}", orderListItemJson, e.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Provides access to the autatenticated user
        /// </summary>
        internal static string getAuthenticateUser()
        {
            return BribeRen.Model.Database.GetGeneralReferenceValue<string>(BribeRen.Model.GeneralValue.Key.BestellfixLogin);
        }

        internal static string getLastFullSyncDate()
        {
            String lastFullSyncDateString = null;

            DateTime? lastFullSyncDate = BribeRen.Model.Database.GetGeneralNullableValue<DateTime>(BribeRen.Model.GeneralValue.Key.BestellfixLastFullSyncDate);
            if (lastFullSyncDate != null)
            {
                // The "o" format round-trips with the RoundtripKind parse in setLastFullSyncDate.
                // Null is returned when no sync date was stored.
                lastFullSyncDateString = ((DateTime)lastFullSyncDate).ToString("o"); // 2014-11-04T14:03:31.0470380+01:00 ISO 8601;
            }

            return lastFullSyncDateString;
        }

        internal static void setLastFullSyncDate(String lastFullSyncDateString)
        {
            // RoundtripKind keeps the DateTimeKind from the text, for example "Z" gives Utc. A
            // null or malformed string throws here, and nothing is stored.
            DateTime lastFullSyncDate = DateTime.Parse(lastFullSyncDateString, null, System.Globalization.DateTimeStyles.RoundtripKind);

            BribeRen.Model.Database.SetGeneralValue<DateTime>(BribeRen.Model.GeneralValue.Key.BestellfixLastFullSyncDate, lastFullSyncDate);
        }

        internal static String getBestellfixSettings()
        {
            return BribeRen.Model.Database.GetGeneralReferenceValue<string>(BribeRen.Model.GeneralValue.Key.BestellfixSettings);
        }

        internal static void setBestellfixSettings(String settingsData)
        {
            BribeRen.Model.Database.SetGeneralValue<string>(BribeRen.Model.GeneralValue.Key.BestellfixSettings, settingsData);
        }
    }

    /// <summary>
    /// NotFound is also what a failed data backup and a failed single download attempt report.
    /// </summary>
    public enum BestellfixNativeRequestResult
    {
        NotFound = 0,

        //process errors
        UnknownError = 1,

        ConnectionError = 2,

        InternalError = 3,

        Successful = 4
    }
}
