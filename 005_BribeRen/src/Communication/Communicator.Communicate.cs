/*
 * Talks to a remote update service and applies its answers to local state. CheckForUpdate posts
 * session details and reports whether an update is available, then refreshes the access token.
 * Communicate first downloads the app package URL and then posts the same payload. It parses added
 * and deleted categories, products, items and assets, queues downloads of legal documents, saves
 * the data in a transaction and runs the file downloader. GetProductGuids copies remote GUIDs onto
 * stored products. Every result reaches the caller through a callback, and the methods share
 * static Session, Database and DownloadOperationList state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using BribeRen.Model;
using BribeRen.ViewModel;
using Util;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using BribeRen.Shared;

namespace BribeRen.Communication
{
    public static partial class Communicator
    {
        /// <summary>
        /// Posts the session's version, language, last update, template version and guid with the
        /// short timeout. The response's "result" value, or an empty string when absent, is run
        /// through IsUpdateAvailable, and that outcome goes to the callback.
        /// </summary>
        public static void CheckForUpdate(
            Action<UpdateCheckResult> resultCallback
            )
        {

            Json.Post(
                Config.CaliforniumServiceURL + Config.UpdateAPIMethod,
                new Dictionary<string, object>() {
                    { "version", Session.ProtocolVersion },
                    { "language", Session.LanguageId },
                    { "last_update", Session.LastUpdate },
                    { "web_template_version", Session.WebTemplateVersion },
                    { "guid", Session.Guid },
                },
                (result, originalResponse, statusCode, exception) =>
                {
                    // Any exception reported by the post becomes ConnectionError, and the access
                    // token is left untouched.
                    if (exception != null)
                    {
                        resultCallback(UpdateCheckResult.ConnectionError);
                    }
                    else
                    {
                        // The callback runs before the token refresh below, so code inside the
                        // callback still sees the old Session.AccessToken.
                        resultCallback(
                            result
                            .GetOrDefault("result", "", url => IsUpdateAvailable(url))
                        );

                        // Refresh AccessToken
                        string lastToken = Session.AccessToken;
                        // When the response has no "access_token", the current token is the
                        // default, so the value stays the same and nothing is logged.
                        Session.AccessToken =
                            result.GetOrDefault("access_token", Session.AccessToken);
                        if (lastToken != Session.AccessToken)
                        {
                            Logger.Log(typeof(Communicator), "setting new token from Update request");
                        }
                    }
                },
                timeoutInMilliseconds: Config.TimeoutShortInMilliseconds
            );
        }

        /// <summary>
        /// The callback can fire more than once: SmallFileDownloadComplete during downloading, then
        /// the final result from DetermineCommunicationResult. It can also fire with Error or
        /// NoContent before anything is posted.
        /// </summary>
        public static void Communicate(Action<CommunicationResult> resultCallback)
        {
            WebHelper.DownloadStringAsync(
                Session.AppPackageUrl,
                (resultString, exception) =>
                {
                    // A null body counts as a failure just like an exception, and nothing is
                    // posted.
                    if (exception != null || resultString == null)
                    {
                        resultCallback(CommunicationResult.Error);
                        return;
                    }

                    // An empty body means there is nothing to apply. The method stops with
                    // NoContent and does not touch LastUpdatePackageCheck.
                    if (resultString == "")
                    {
                        resultCallback(CommunicationResult.NoContent);
                        return;
                    }

                    // Same endpoint and payload as CheckForUpdate. Here the full response is
                    // applied rather than only checked.
                    Json.Post(
                        Config.CaliforniumServiceURL + Config.UpdateAPIMethod,
                        new Dictionary<string, object>() {
                            { "version", Session.ProtocolVersion },
                            { "language", Session.LanguageId },
                            { "last_update", Session.LastUpdate },
                            { "web_template_version", Session.WebTemplateVersion },
                            { "guid", Session.Guid },
                        },
                        (result, originalResponse, statusCode, postException) =>
                        {
                            // A failed post skips all parsing, saving and downloading.
                            if (postException != null)
                            {
                                resultCallback(CommunicationResult.FailedSendingApprovalRequest);
                            }
                            else
                            {
                                // Each list receives whatever Entity.ParseToList returns for its
                                // response key. A missing key is passed in as null, and the result
                                // goes unchanged to AddEntities during the save.
                                List<Category> categoriesToAdd = null;
                                List<Product> productsToAdd = null;
                                List<Item> itemsToAdd = null;
                                List<Asset> assetsToAdd = null;

                                Action<dynamic> parseCategories =
                                    value => categoriesToAdd = Entity.ParseToList<Category>(value);
                                Action<dynamic> parseProducts =
                                    value => productsToAdd = Entity.ParseToList<Product>(value);
                                Action<dynamic> parseItems =
                                    value => itemsToAdd = Entity.ParseToList<Item>(value);
                                Action<dynamic> parseAssets =
                                    value => assetsToAdd = Entity.ParseToList<Asset>(value);

                                parseCategories(result.GetOrDefault("categories", null));
                                parseProducts(result.GetOrDefault("products", null));
                                parseItems(result.GetOrDefault("items", null));
                                parseAssets(result.GetOrDefault("assets", null));

                                // When "deleted" is absent, an empty dictionary stands in, so
                                // every ids list below is null and that null is what
                                // DeleteEntitiesWithIds receives.
                                Dictionary<string, dynamic> deletedDict =
                                    result.GetOrDefault("deleted", new Dictionary<string, dynamic>());

                                Func<string, List<long>> idsForKey = key =>
                                {
                                    dynamic ids = deletedDict.GetOrDefault(key, null);
                                    return ids != null ? Json.ToList<long>(ids) : null;
                                };

                                Func<string, List<string>> namesForKey = key =>
                                {
                                    dynamic names = deletedDict.GetOrDefault(key, null);
                                    return names != null ? Json.ToList<string>(names) : null;
                                };

                                List<long> categoriesToDelete = idsForKey("categories");
                                List<long> productsToDelete = idsForKey("products");
                                List<long> itemsToDelete = idsForKey("items");
                                List<long> assetsToDelete = idsForKey("assets");

                                // WebTemplateVersion
                                string pendingWebTemplateVersion = result.GetOrDefault("web_template_version", null);

                                // When the response has no "files" object, addFileDownload does
                                // nothing for any key, and no legal document is queued.
                                dynamic files = result.GetOrDefault("files", null);

                                // Queues one update-package download into Config.HtmlFolderPath
                                // under the file name alone. For example, "docs/imprint.html" is
                                // saved as HtmlFolderPath/imprint.html. The general value stores
                                // the full path as received. Length comes from the matching length
                                // key, or 0 when that key is null.
                                Action<string, string> addFileDownload = (key, lengthKey) =>
                                {
                                    string filePath = files != null ? files[key] : null;
                                    if (filePath != null)
                                    {
                                        // The folder is created before the operation is queued, so
                                        // the download has an existing destination directory.
                                        FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Config.HtmlFolderPath);

                                        var downloadOperation = new FileDownloadInfo()
                                        {
                                            Operation = FileDownloadInfo.OperationType.Update,
                                            SourcePath = Path.GetFileName(filePath),
                                            SourceType = FileDownloadInfo.FileType.UpdatePackage,
                                            AbsoluteDestinationPath = Path.Combine(
                                                        Config.HtmlFolderPath,
                                                        Path.GetFileName(filePath)
                                                    ),
                                            Length =
                                                lengthKey == null ? 0 : files[lengthKey] ?? 0
                                        };

                                        // Downloads are only queued here. They start when
                                        // FileDownloader.Run is called after the data is saved.
                                        DownloadOperationList.Add(downloadOperation);

                                        // The key picks which general value records the path. The
                                        // early returns just end the check chain once a key has
                                        // matched.
                                        if (key.Equals("imprint"))
                                        {
                                            Database.SetGeneralValue<string>(
                                                GeneralValue.Key.DynamicImpressumFileName,
                                                filePath
                                            );
                                            return;
                                        }

                                        if (key.Equals("privacy_note"))
                                        {
                                            Database.SetGeneralValue<string>(
                                                GeneralValue.Key.DynamicPrivacyFileName,
                                                filePath
                                            );
                                            return;
                                        }

                                        if (key.Equals("terms_of_use"))
                                        {
                                            Database.SetGeneralValue<string>(
                                                GeneralValue.Key.DynamicTermsOfUseFileName,
                                                filePath
                                            );
                                        }
                                    }
                                };

                                // ImprintFile
                                addFileDownload("imprint", "imprint_length");

                                // TermsOfUseFile
                                addFileDownload("terms_of_use", "terms_of_use_length");

                                // LegalInformationFile
                                addFileDownload("privacy_note", "privacy_note_length");

                                // Deletions run before additions inside one transaction. An entity
                                // listed both as deleted and as added is therefore removed and
                                // then written again, rather than removed after being added.
                                Action saveChanges = () =>
                                {
                                    Database.Connection.BeginTransaction();
                                    Database.DeleteEntitiesWithIds<Category>(categoriesToDelete);
                                    Database.DeleteEntitiesWithIds<Product>(productsToDelete);
                                    Database.DeleteEntitiesWithIds<Item>(itemsToDelete);
                                    Database.DeleteEntitiesWithIds<Asset>(assetsToDelete);
                                    Database.AddEntities<Category>(categoriesToAdd);
                                    Database.AddEntities<Product>(productsToAdd);
                                    Database.AddEntities<Item>(itemsToAdd);
                                    Database.AddEntities<Asset>(assetsToAdd);
                                    Database.Connection.Commit();

                                    // The web template version is stored after the commit, and
                                    // only when the response included one.
                                    if (pendingWebTemplateVersion != null)
                                    {
                                        Database.SetGeneralValue<string>(
                                            GeneralValue.Key.WebTemplateVersion,
                                            pendingWebTemplateVersion);
                                    }

                                    // Without an "update" value, the local current time becomes
                                    // the recorded last update.
                                    DateTime lastUpdate = result.GetOrDefault("update", DateTime.Now);
                                    Database.SetGeneralValue<DateTime>(GeneralValue.Key.LastUpdate, lastUpdate);

                                    // Clears the flag that an earlier update check may have set.
                                    Session.UpdateAvailable = false;
                                };

                                // The data is saved before any file download starts. The database
                                // therefore holds the new entities even if the downloads later
                                // fail.
                                saveChanges();

                                // Three callbacks are passed to the downloader: one for
                                // per-operation completion, one for progress and one for the final
                                // outcome.
                                FileDownloader.Run(
                                    (progressPercentage, userState) =>
                                    {
                                        // A user state of exactly an empty string is what triggers
                                        // SmallFileDownloadComplete. Any other state is ignored
                                        // here.
                                        if ((string)userState == "")
                                        {
                                            resultCallback(CommunicationResult.SmallFileDownloadComplete);
                                        }
                                    },
                                    (totalProgress, bytesReceivedInOperation, singleProgress) =>
                                    {
                                        // The label always shows totalProgress. The bar value is
                                        // totalProgress only when local data is not prioritized,
                                        // and stays at 0 otherwise.
                                        ViewModelContainer.LoadingScreenViewModel.UpdateProgressBar(
                                                    Simple.Format(
                                                        AppResources.GetString(
                                                            "data_update_inprogress"),
                                                        totalProgress),
                                                        !Config.PrioritizeLocalData ? totalProgress : 0
                                                        );
                                    },
                                    downloadResult =>
                                    {
                                        // Turns the downloader's overall result into the final
                                        // CommunicationResult for the caller.
                                        DetermineCommunicationResult(
                                            downloadResult,
                                            resultCallback);
                                    }
                                );
                            }
                        }
                    );

                    // Set once the post has been started, not when it finishes. The earlier
                    // returns for errors or empty content skip it.
                    Session.LastUpdatePackageCheck = DateTime.Now;
                });
        }

        /// <summary>
        /// Ignores every argument and synchronously reports an empty list of files.
        /// </summary>
        public static void CheckUpdateFiles(
            Dictionary<Category, string> imageNamesByCategory,
            Dictionary<Product, string> imageNamesByProduct,
            Dictionary<Item, string> imageNamesByItem,
            Dictionary<Item, string> documentFileNamesByItem,
            Dictionary<Asset, string> imageNamesByPromotionImage,
            Dictionary<Asset, string> imageNamesByCompanyLogo,
            Action<List<string>> resultCallback
            )
        {
            resultCallback(new List<string>());
        }

        public static void GetProductGuids(
            List<Product> products,
            Action<LoginResultStatus> resultCallback
        )
        {
            // Posts version, language and guid to the GUID method. The response is read as a map
            // from product id strings to GUIDs.
            Json.Post(
                Config.CaliforniumServiceURL + Config.GetGuidsAPIMethod,
                new Dictionary<string, object>() {
                    { "version", Session.ProtocolVersion },
                    { "language", Session.LanguageId },
                    { "guid", Session.Guid },
                },
                (result, originalResponse,statusCode, exception) =>
                {
                    // UnknownError stays the result for a failed post unless the As call sets
                    // InternalError for a WebException.
                    LoginResultStatus getGuidResult = LoginResultStatus.UnknownError;

                    if (exception != null)
                    {
                        // Product GUIDs are left unchanged on this path. Only the status reflects
                        // the failure.
                        exception.As<WebException>(e => getGuidResult = LoginResultStatus.InternalError);
                    }
                    else
                    {
                        // Success is set before products are touched, because the update below
                        // does not change the status.
                        getGuidResult = LoginResultStatus.Successful;

                        // for each Id in Result try to set it into Product
                        Database.GetEntities<Product>().NullSafe(v => v.ForEach(product =>
                            {
                                string localProductGuid = product.Guid;
                                string remoteProductGuid = result
                                    .GetOrDefault(product.Id.ToString(), null);

                                // A product whose id is missing from the response keeps its local
                                // GUID and is not written back.
                                if (remoteProductGuid != null)
                                {
                                    product.Guid = remoteProductGuid;
                                    // The changed product is persisted with AddEntity, one call
                                    // per updated product.
                                    Database.AddEntity(product);
                                }
                            }));
                    }

                    // The callback runs exactly once, whether the post failed or succeeded.
                    resultCallback(getGuidResult);
                }
            );
        }
    }
}
