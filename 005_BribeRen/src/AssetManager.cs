/*
 * Decides whether an asset's copy under the HTML folder can be shown or has to be downloaded. A
 * local copy counts only if the asset has a non-empty MD5 checksum and the file exists. When the
 * asset's ValidFile flag is not already set, the file is re-hashed and a match is saved to the
 * database. GetMD5Checksum asks Communicator for a fresh checksum. Its callback clears the flag,
 * re-verifies, and then either shows the file in the main window or requests a download, with an
 * error message on failure.
 */
using System;
using System.Collections.Generic;
using BribeRen.Model;
using System.IO;
using BribeRen.UI;
using Util;
using System.Net;
using BribeRen.Communication;

namespace BribeRen
{
    public static class AssetManager
    {
        /// <summary>
        /// The cheap checks run first, so hashing only happens for a file that exists and has a
        /// known checksum.
        /// </summary>
        public static bool CheckValidAssetLocally(Asset asset)
        {
            var targetPath = Path.Combine(Shared.Config.HtmlFolderPath, asset.FileReference);
            var md5Checksum = asset.MD5Checksum;
            if (md5Checksum == null || md5Checksum == string.Empty)
            {
                return false;
            }

            if (!new FileInfo(targetPath).Exists)
            {
                return false;
            }


            return verifyMD5Checksum(asset, targetPath);

        }

        private static bool verifyMD5Checksum(Asset asset, string targetPath)
        {
            var fileIsValid = asset.ValidFile;
            // A flag that is already true skips hashing entirely, so a file changed on disk after
            // verification still passes.
            if (!fileIsValid)
            {
                // Will return false if file is damaged / invalid, 
                // that is because this file can no longer be trusted
                var matchesOnRecalculation =  MD5Utils.VerifyMd5Hash(targetPath, asset.MD5Checksum);
                // Only a match is saved. A mismatch leaves the flag false and the database
                // untouched.
                if (matchesOnRecalculation) {
                    fileIsValid = true;
                    asset.ValidFile = true;
                    Database.AddEntity(asset);
                }
            }
            
            return fileIsValid;
        }

        internal static bool MD5ChecksumPresent(Asset asset)
        {
            var checksum = asset.MD5Checksum;
            // Same test CheckValidAssetLocally applies before reading the file.
            return checksum  != null && checksum != string.Empty;
        }

        internal static WebRequest GetMD5Checksum(Asset asset, Action requestFinishedCallback)
        {
            var callback = new Action<Communicator.MD5ChecksumResult, Dictionary<string, object>>((resultEnum, result)=>{
                // Runs before any result handling, whatever the outcome.
                requestFinishedCallback();
                var filePath = Path.Combine(Shared.Config.HtmlFolderPath, asset.FileReference);
                
                switch(resultEnum)
                {
                    case Communicator.MD5ChecksumResult.Successful:
                        dynamic md5Checksum = result.GetOrDefault("md5_checksum");
                        // A missing or empty checksum from the server is treated as a failure and
                        // shows the error message.
                        if (md5Checksum != null && md5Checksum != string.Empty)
                        {
                            // Assume its wrong in all matters until verification has been completed
                            asset.ValidFile = false;
                            asset.MD5Checksum = md5Checksum;
                            // The flag was just cleared, so this always recomputes the hash
                            // against the new checksum.
                            if (CheckValidAssetLocally(asset))
                            {
                                // Is added to db on this operation
                                MainWindow.Instance.NavigateToFile(filePath);
                                Database.TrackShow(asset);
                                return;
                            }

                            // Reached when the file is missing or its hash differs from the server
                            // checksum.
                            dispatchAssetDownloadCallback(asset);
                        }
                        
                        else showMD5ChecksumErrorMessage();
                        break;
                    case Communicator.MD5ChecksumResult.ConnectionError:
                        // Falls back to the cached file without checking its hash. The show is
                        // tracked even when only the error appears.
                        if (!filePath.IsNullOrWhiteSpace() && new FileInfo(filePath).Exists) MainWindow.Instance.NavigateToFile(filePath); // Only allow offline use if there is a chache to avoid an error screen
                        else showMD5ChecksumErrorMessage();
                        Database.TrackShow(asset);
                        break;
                    // These failures show the error and record no show.
                    case Communicator.MD5ChecksumResult.UnknownError:
                    case Communicator.MD5ChecksumResult.InternalError:
                    case Communicator.MD5ChecksumResult.NotAcceptable:
                        showMD5ChecksumErrorMessage();
                        break;
                    default:
                        showMD5ChecksumErrorMessage();
                        break;
                }
            });
            return Communicator.GetMD5Checksum(asset, callback);
        }

        private static void showMD5ChecksumErrorMessage()
        {
            MainWindow.Instance.ShowDynamicFileDownloadErrorMessage();
        }

        private static void dispatchAssetDownloadCallback(Asset asset)
        {
            // Saved before the request, so the new checksum is stored with ValidFile still false.
            Database.AddEntity(asset);
            // Dispatcher.Invoke runs RequestDynamicFile on the application's UI thread and waits
            // for it to return before tracking the show.
            App.Current.Dispatcher.Invoke(new MainWindow.assetParamDelegate(MainWindow.Instance.RequestDynamicFile), asset);
            Database.TrackShow(asset);
        }
    }
}
