/*
 * Checks a remote service for newer Bestellfix data and scripts, queues the files that need
 * downloading, and reports the outcome through callbacks. The login path,
 * dispatchBestellfixCheckUpdate, maps each result onto a LoginResult. assembleBestellfixUpdateData
 * runs the same scripts-then-static-files chain but passes plain BestellfixUpdateResult values.
 * BestellfixUpdate first makes sure Bestellfix settings are stored, then registers a deferred
 * action in Session. CollectBestellfixStaticFileUpdate fills
 * Session.BestellfixLastUpdatesByModule, and that deferred action later writes it to the database
 * and builds the page that loads the scripts. Nothing here fetches file contents: entries are only
 * added to DownloadOperationList.
 */
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BribeRen.Model;
using Util;

namespace BribeRen.Communication
{
    public static partial class Communicator
    {
        #region Dispatch

        /// <summary>
        /// Runs the remote check, then writes each outcome into the same loginResult object as a
        /// LoginResultStatus and hands that object to resultCallback.
        /// </summary>
        static void dispatchBestellfixCheckUpdate(
            Action<LoginResult> resultCallback,
            LoginResult loginResult)
        {
            BestellfixCheckUpdate((BestellfixUpdateResult resultEnum, dynamic result) =>
            {
                // Invoke runs the whole mapping synchronously on the dispatcher of the current WPF
                // application, so the branches that call resultCallback directly do so on that
                // thread.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    Log.WriteLine("BestellfixCheckUpdate result: " + resultEnum);
                    if (resultEnum == BestellfixUpdateResult.ConnectionError)
                    {
                        loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
                        resultCallback(loginResult);
                    }
                    else if (resultEnum == BestellfixUpdateResult.InternalError)
                    {
                        loginResult.loginResultStatus = LoginResultStatus.InternalError;
                        resultCallback(loginResult);
                    }
                    else if (resultEnum == BestellfixUpdateResult.NoUpdateAvailable)
                    {
                        loginResult.loginResultStatus = LoginResultStatus.Successful;
                        resultCallback(loginResult);
                    }
                    else if (resultEnum == BestellfixUpdateResult.UpdateAvailable)
                    {
                        // A null "Scripts" entry falls back to DateTime(0), which has the same
                        // ticks as DateTime.MinValue. isScriptsUpdateAvailable then returns false
                        // whatever is stored, and the code goes straight to the static files.
                        DateTime lastScriptUpdate =
                        (result["Scripts"])
                            ??
                            (new DateTime(0) as dynamic); // minimum value for timestamp

                        if (isScriptsUpdateAvailable(lastScriptUpdate))
                        {
                            // Scripts come first: their list is queued before the static files.
                            // The static-file step runs only after a Successful scripts request,
                            // and each of the three error results ends the chain with the matching
                            // login status.
                            CollectBestellfixScriptsUpdate((BestellfixUpdateResult bestellfixScriptUpdateResultEnum, dynamic scriptCheckResult) =>
                            {
                                if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.InternalError)
                                {
                                    loginResult.loginResultStatus = LoginResultStatus.InternalError;
                                    resultCallback(loginResult);
                                }
                                else if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.ConnectionError)
                                {
                                    loginResult.loginResultStatus = LoginResultStatus.ConnectionError;
                                    resultCallback(loginResult);
                                }
                                else if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.UnknownError)
                                {
                                    loginResult.loginResultStatus = LoginResultStatus.UnknownError;
                                    resultCallback(loginResult);
                                }
                                else if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.Successful)
                                {
                                    AddBestellfixScriptsToFileDownloadList(scriptCheckResult);

                                    afterSuccessfulBestellfixCheckUpdate(resultCallback, loginResult, result);
                                }
                            });
                        }
                        else
                        {
                            afterSuccessfulBestellfixCheckUpdate(resultCallback, loginResult, result);
                        }
                    }
                    else
                    {
                        // Any check result not listed above is reported as UnknownError.
                        loginResult.loginResultStatus = LoginResultStatus.UnknownError;
                        resultCallback(loginResult);
                    }
                }
                );
            });
        }

        #endregion

        #region Assemble Json

        /// <summary>
        /// Same scripts-then-static-files chain as the login path, without the login mapping. Error
        /// results from the scripts request reach resultCallback unchanged.
        /// </summary>
        internal static void assembleBestellfixUpdateData(
            Action<BestellfixUpdateResult> resultCallback,
            dynamic result)
        {
            DateTime lastScriptUpdate =
                (result["Scripts"])
                ??
                (new DateTime(0) as dynamic); // minimum value for timestamp

            if (isScriptsUpdateAvailable(lastScriptUpdate))
            {
                CollectBestellfixScriptsUpdate((BestellfixUpdateResult bestellfixScriptUpdateResultEnum, dynamic scriptCheckResult) =>
                {
                    if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.InternalError || bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.ConnectionError)
                    {
                        resultCallback(bestellfixScriptUpdateResultEnum);
                    }
                    else if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.UnknownError)
                    {
                        resultCallback(bestellfixScriptUpdateResultEnum);
                    }
                    else if (bestellfixScriptUpdateResultEnum == BestellfixUpdateResult.Successful)
                    {
                        AddBestellfixScriptsToFileDownloadList(scriptCheckResult);

                        CollectBestellfixStaticFileUpdate(resultCallback, result);
                    }
                });
            }
            else
            {
                CollectBestellfixStaticFileUpdate(resultCallback, result);
            }

        }
        #endregion

        #region Logging in

        #region updates

        /// <summary>
        /// True only when the remote timestamp is strictly later than the stored
        /// LastBestellfixUpdateScripts. With nothing stored, the local value is DateTime.MinValue,
        /// so any remote value above tick 0 counts as newer; equal values never do. DateTime
        /// comparison looks only at ticks, so the Kind of either value does not matter.
        /// </summary>
        static bool isScriptsUpdateAvailable(DateTime scriptsLastUpdate)
        {
            DateTime internalScriptsLastUpdate = Model.Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastBestellfixUpdateScripts) ?? DateTime.MinValue;

            bool success = true;

            if (internalScriptsLastUpdate < scriptsLastUpdate)
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Wraps the login callback so the static-file step's result becomes the login status.
        /// loginResult is marked Successful only through this route or the NoUpdateAvailable
        /// branch.
        /// </summary>
        static void afterSuccessfulBestellfixCheckUpdate(
        Action<LoginResult> resultCallback,
        LoginResult loginResult,
        dynamic bestellfixCheckUpdateResult)
        {
            Action<BestellfixUpdateResult> afterBestellfixFilesUpdate = (BestellfixUpdateResult bestellfixFileUpdateResultEnum) =>
            {
                if (bestellfixFileUpdateResultEnum == BestellfixUpdateResult.InternalError)
                {
                    loginResult.loginResultStatus = LoginResultStatus.InternalError;
                    resultCallback(loginResult);
                }
                else if (bestellfixFileUpdateResultEnum == BestellfixUpdateResult.UnknownError)
                {
                    loginResult.loginResultStatus = LoginResultStatus.UnknownError;
                    resultCallback(loginResult);
                }
                else if (bestellfixFileUpdateResultEnum == BestellfixUpdateResult.Successful)
                {
                    loginResult.loginResultStatus = LoginResultStatus.Successful;
                    resultCallback(loginResult);
                }
            };

            CollectBestellfixStaticFileUpdate(afterBestellfixFilesUpdate, bestellfixCheckUpdateResult);
        }

        #endregion

        /// <summary>
        /// Public entry point for updating. The caller's callback runs only after the settings are
        /// found locally or the settings request has answered. The after-download action is
        /// registered whatever that result is.
        /// </summary>
        public static void BestellfixUpdate(Action<BestellfixUpdateResult> resultCallback)
        {
            Action<BestellfixUpdateResult> bestellfixCheckAction = (bestellfixUpdateResult) =>
            {
                // Stored in Session for later execution once the queued files are downloaded. It
                // reads the same dictionary that CollectBestellfixStaticFileUpdate fills, so it is
                // only meaningful after that collection has run.
                Session.ActionToPerformAfterBestellfixFilesDownload = () =>
                {
                    // An empty lookup means no module timestamp was recorded. The database then
                    // keeps its old values, and the next check asks for the same data again.
                    if (Session.BestellfixLastUpdatesByModule.Count == 0)
                    {
                        Log.WriteLine("new bestellfix Last Update is still new DateTime(0) even though update was available. Update may have failed!");
                    }
                    else
                    {
                        Model.Database.SetLastUpdateBestellfix(Session.BestellfixLastUpdatesByModule);
                    }
                    Session.BestellfixUpdateAvailable = false;
                    // the Order view's page loads the downloaded scripts
                    InjectFinalBestellfixHtml(() => { });
                };

                resultCallback(bestellfixUpdateResult);
            };

            ensureBestellfixSettingsExist(bestellfixCheckAction);
        }

        /// <summary>
        /// A non-null stored settings string skips the request. On null, getBestellfixSettings
        /// calls the action from its own response callback, so the action runs exactly once on
        /// either path.
        /// </summary>
        static void ensureBestellfixSettingsExist(Action<BestellfixUpdateResult> afterBestellfixSettingsCheckAction)
        {
            string bestellfixSettings =
                Model.Database.GetGeneralReferenceValue<string>(GeneralValue.Key.BestellfixSettings);

            if (bestellfixSettings == null)
            {
                getBestellfixSettings(afterBestellfixSettingsCheckAction);
                return; // note: the extra call of afterBestellfixSettingsCheckAction is within the method.
            }

            afterBestellfixSettingsCheckAction(BestellfixUpdateResult.Successful);
        }

        static void getBestellfixSettings(Action<BestellfixUpdateResult> resultCallback)
        {
            // The relative settings path is resolved against TorberioBaseUrlToClient, following
            // standard URI resolution rules for how base and relative paths combine.
            string url = new Uri(TorberioBaseUrlToClient, BestellfixSettingsUrl).ToString();

            Log.WriteLine(url + " " + GetMethod);

            try
            {
                var jsonRequest = CreateBestellfixRequest(url, GetMethod);

                jsonRequest.Timeout = BestellfixTimeout;

                SendJson(
                    jsonRequest,
                    (Dictionary<string, object> result, string originalResponse, int statusCode, System.Exception exception) =>
                    {
                        // UnknownError is only the starting value; both branches below replace it.
                        var bestellfixUpdateResult = BestellfixUpdateResult.UnknownError;

                        if (exception != null)
                        {
                            Log.WriteLine(string.Format(
                                "Bestellfix Settings Get via Torberio failed with exception: {0}",
                                exception.ToString()
                            ));
                            bestellfixUpdateResult = BestellfixUpdateResult.InternalError;
                        }
                        else
                        {
                            // The raw response text is stored, not the parsed dictionary. Success
                            // here depends only on whether exception is null.
                            Model.Database.SetGeneralValue<string>(
                                GeneralValue.Key.BestellfixSettings,
                                originalResponse);

                            bestellfixUpdateResult = BestellfixUpdateResult.Successful;
                        }


                        resultCallback(bestellfixUpdateResult);
                    }
                );
            }
            catch (Exception e)
            {
                Log.WriteLine(e);

                // An exception thrown while building or sending the request counts as
                // ConnectionError. A failure reported through the callback counts as
                // InternalError.
                resultCallback(BestellfixUpdateResult.ConnectionError);
            }
        }

        #endregion

        #region Bestellfix Downloads

        /// <summary>
        /// Compares each module's remote timestamp with the one stored in the database, queues a
        /// download for each newer module, and records which timestamps may be saved. It reports
        /// Successful as soon as the entries are queued.
        /// </summary>
        static void CollectBestellfixStaticFileUpdate(
            Action<BestellfixUpdateResult> resultCallback,
            dynamic bestellfixCheckUpdateResult)
        {
            string url;
            var lastUpdateDbBestellfix = Model.Database.GetLastUpdateBestellfixLookup();
            // The Session dictionary itself is cleared and filled, not a copy, so the action
            // registered by BestellfixUpdate sees these entries.
            var newLastUpdateBestellfixLookup = Session.BestellfixLastUpdatesByModule;
            newLastUpdateBestellfixLookup.Clear();
            bool allBestellfixUpdatesSucessfullyDownloaded = true;
            bool afterBestellfixValueListsDownloadAttempt = false;
            bool afterBestellfixProductLibsDownloadAttempt = false;

            // A null source path queues nothing. The destination is DataBestellfixFolderPath plus
            // "<filenameKey>.json"; for example, "WerteListen" gives WerteListen.json. Both
            // Bestellfix folders are created before the entry is added, and Length is left at 0.
            Action<string, string> addFileDownloadToDownloadList =
                (string UriSourcePathKey, string filenameKey) =>
                {
                    if (UriSourcePathKey != null)
                    {
                        string sourceUrl =
                            new Uri(
                                UriSourcePathKey,
                                UriKind.Relative
                            ).ToString();

                        string destinationFilePath = Path.Combine(Shared.Config.DataBestellfixFolderPath, string.Format("{0}.json", filenameKey));

                        FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlBestellfixFolderPath);
                        FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.DataBestellfixFolderPath);

                        DownloadOperationList.Add(
                              new FileDownloadInfo
                              {
                                  Operation = FileDownloadInfo.OperationType.Update,
                                  SourcePath = sourceUrl,
                                  SourceType = FileDownloadInfo.FileType.BestellfixFile,
                                  AbsoluteDestinationPath = destinationFilePath,
                                  Length = 0
                              }
                         );
                    }
                };

            foreach (string key in Parsing.Bestellfix.updateInfoKeys)
            {
                // modelKey names the destination file. It equals key except in the product-library
                // case, which maps to "ProduktGruppen".
                string modelKey = key; // Model

                DateTime remoteLastUpdate = bestellfixCheckUpdateResult[key]; // note: minimum value for timestamp must be sent instead of null
                // A module missing from the database compares as DateTime(0), so any later remote
                // timestamp triggers its download.
                DateTime localLastUpdate = lastUpdateDbBestellfix.GetOrDefault(key, new DateTime(0));

                // Marks the value as UTC so the timestamp saved later carries that Kind. The
                // comparison below uses ticks only.
                remoteLastUpdate = DateTime.SpecifyKind(remoteLastUpdate, DateTimeKind.Utc);
                if (remoteLastUpdate > localLastUpdate)
                {
                    // url is reset for each key. It stays null for "Scripts", for unknown keys and
                    // for repeats of a shared download, so those keys queue nothing.
                    url = null;

                    switch (key)
                    {
                        case "KatalogArtikel":
                            url = BestellfixArticlesUrl.ToString();
                            break;

                        case "WerteListen":
                            // Value lists are queued at most once through this case during one
                            // collection.
                            if (afterBestellfixValueListsDownloadAttempt)
                            {
                                break;
                            }
                            else
                            {
                                url = BestellfixValueListsUrl.ToString();
                                afterBestellfixValueListsDownloadAttempt = true;
                            }
                            break;

                        case BestellfixColorShortNames:
                            url = BestellfixColorShortNamesUrl.ToString();
                            break;

                        case "Oberflaechen":
                            modelKey = "Oberflaechen";
                            url = BestellfixSurfaceUrl.ToString();
                            break;

                        case BestellfixColors:
                            modelKey = BestellfixColors;
                            url = BestellfixColorsUrl.ToString();
                            break;

                        case BestellfixColorGroups:
                            modelKey = BestellfixColorGroups;
                            url = BestellfixColorGroupsUrl.ToString();
                            break;

                        // These four keys share one download saved as ProduktGruppen.json.
                        // Example: if "Varianten" and "UI" are both newer, "Varianten" queues the
                        // file and sets the flag. "UI" then finds the flag set and leaves url
                        // null, but its own timestamp is still recorded, since the shared file
                        // covers it.
                        case "Varianten":
                        case "UI":
                        case "ProduktFamilien":
                        case "ProduktGruppen":
                            // Families and groups also depend on the value lists, so those are
                            // queued here if the "WerteListen" case has not queued them yet.
                            if (key == "ProduktFamilien" || key == "ProduktGruppen")
                            {
                                if (!afterBestellfixValueListsDownloadAttempt)
                                {
                                    addFileDownloadToDownloadList(
                                        BestellfixValueListsUrl.ToString(),
                                        "WerteListen"
                                    );
                                }
                            }


                            if (afterBestellfixProductLibsDownloadAttempt)
                            {
                                break; // the "continue" with downloading is done below, a "continue" here would not be correct
                            }
                            else
                            {
                                modelKey = "ProduktGruppen";
                                url = BestellfixProductGroupsUrl.ToString();
                                afterBestellfixProductLibsDownloadAttempt = true;
                                break;  // the "continue" with downloading is done below, a "continue" here would not be correct
                            }

                        // The "Scripts" timestamp is recorded like any other key, but no static
                        // file is queued for it.
                        case "Scripts":
                            // the script files themselves are collected by CollectBestellfixScriptsUpdate()
                            break;

                        // For an unknown key the timestamp is not recorded, so a later check will
                        // see it as newer again.
                        default:
                            // json format error - unknown key
                            allBestellfixUpdatesSucessfullyDownloaded = false;
                            break;
                    }

                    // download
                    addFileDownloadToDownloadList(url, modelKey);

                    // Only the default case clears the flag, and it is reset after every key, so
                    // one unknown key does not keep later keys from being recorded.
                    if (allBestellfixUpdatesSucessfullyDownloaded)
                    {
                        // only remember this bestellfix data-set-lastUpdate as done, if neither earlier updates, nor this very download has failed, to ensure a later new try.
                        newLastUpdateBestellfixLookup.Add(key, remoteLastUpdate);
                    }
                    allBestellfixUpdatesSucessfullyDownloaded = true;
                }
            }
            // Reported right after queueing; the files themselves are not fetched at this point.
            resultCallback(BestellfixUpdateResult.Successful);
        }

        /// <summary>
        /// Asks the service which scripts changed and passes the returned array to resultCallback.
        /// On a synchronous exception it passes null instead.
        /// </summary>
        static void CollectBestellfixScriptsUpdate(
            Action<BestellfixUpdateResult, object> resultCallback)
        {
            string url = new Uri(TorberioBaseUrlToClient, BestellfixCheckScriptsUrl).ToString();

            DateTime? localLastUpdate =
                    Model.Database.GetGeneralNullableValue<DateTime>(
                        GeneralValue.Key.LastBestellfixUpdateScripts);

            // With a stored timestamp, only scripts changed since then are requested. The value is
            // written in round-trip "o" format and escaped, so a ':' in it becomes %3A.
            if (localLastUpdate != null)
            {
                string utcTime = ((DateTime)localLastUpdate).ToString("o");

                url = String.Format("{0}?lastUpdate={1}", url, Uri.EscapeDataString(utcTime));
            }
            // otherwise, ALL scripts are wanted

            Log.WriteLine(url + " " + GetMethod);

            try
            {
                var jsonRequest = CreateBestellfixRequest(url, GetMethod);
                jsonRequest.Timeout = BestellfixTimeout;

                SendJsonWithArrayResponse(
                    jsonRequest,
                    (object[] result, string originalResponse, int statusCode, System.Exception exception) =>
                    {

                        // UnknownError is only the starting value; both branches below replace it.
                        var bestellfixUpdateResult = BestellfixUpdateResult.UnknownError;

                        if (exception != null)
                        {
                            Log.WriteLine(string.Format(
                                "Bestellfix Script Update Check via Torberio failed with exception: {0}",
                                exception.ToString()
                            ));
                            bestellfixUpdateResult = BestellfixUpdateResult.InternalError;
                        }
                        else
                        {
                            bestellfixUpdateResult = BestellfixUpdateResult.Successful;
                        }

                        // result is passed even when an exception occurred. The callers shown read
                        // it only after Successful.
                        resultCallback(bestellfixUpdateResult, result);
                    }
                );
            }
            catch (Exception e)
            {
                Log.WriteLine(e);

                // As in getBestellfixSettings, a synchronous failure counts as ConnectionError
                // rather than InternalError.
                resultCallback(BestellfixUpdateResult.ConnectionError, null);
            }
        }

        /// <summary>
        /// Writes the Bestellfix page (html_bestellfix/index.html) that loads the downloaded Bestellfix scripts, then calls done.
        /// </summary>
        static void InjectFinalBestellfixHtml(Action done)
        {
            try
            {
                // A missing data folder yields an empty array, so the page is written with no
                // script tags.
                string[] scriptFilePaths = Directory.Exists(Shared.Config.DataBestellfixFolderPath)
                    ? Directory.GetFiles(Shared.Config.DataBestellfixFolderPath, "*.js", SearchOption.AllDirectories)
                    : new string[0];
                // Ordinal sorting fixes the load order by character code, so "B.js" comes before
                // "a.js".
                Array.Sort(scriptFilePaths, StringComparer.Ordinal);
                // new Uri(path).AbsoluteUri turns each absolute file path into a file URI,
                // escaping characters such as spaces as %20.
                string scriptTags = string.Concat(Array.ConvertAll(scriptFilePaths, path => string.Format("<script src=\"{0}\"></script>\n", new Uri(path).AbsoluteUri)));
                string indexFilePath = Path.Combine(FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlBestellfixFolderPath), "index.html");
                // Replaces any existing index.html on every call.
                File.WriteAllText(indexFilePath, "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n" + scriptTags + "</head>\n<body>\n</body>\n</html>\n");
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so done() below runs in every case.
                Log.WriteLine(e);
            }
            done();
        }

        #endregion
    }
}
