using System;
using System.IO;
using BribeRen;
using BribeRen.Communication;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class ClientUpdateTests : ProgramTest
    {
        [Fact]
        public void ANewClientIsQueuedIntoTheUpdateFolderAndUnpacksThereForTheUpdater()
        {
            using (var backend = new Backend())
            using (var zip = new ZipFile())
            using (var zipBytes = new MemoryStream())
            {
                zip.AddEntry("Prinotor App 2.0.exe", "new client");
                zip.AddEntry("lib/Util.dll", "new library");
                zip.Save(zipBytes);
                Shared.Config.BaseUrl = backend.Url;
                backend.On("POST /v3/clients/windows_client_update", 200,
                    "{\"new_version_available\":true,\"next_version_file\":\"" + backend.Url + "/client/2.1.zip\",\"will_wipe_data\":true}");
                backend.On("GET /client/2.1.zip", 200, zipBytes.ToArray(), "application/zip");

                var check = TestProgram.Wait<Tuple<Communicator.ClientUpdateCheckResult, FileDownloadInfo?, bool>>(done =>
                    Communicator.CheckIfClientUpdateAvailable((result, info, willWipeData) => done(Tuple.Create(result, info, willWipeData))));

                Assert.Equal(Communicator.ClientUpdateCheckResult.UpdateAvailable, check.Item1);
                Assert.True(check.Item3);
                var download = check.Item2.Value;
                Assert.Equal(FileDownloadInfo.OperationType.Update, download.Operation);
                Assert.Equal(Path.Combine(Shared.Config.UserFolderPath, "tempUpdateData", "Prinotor App 2.0.zip"), download.AbsoluteDestinationPath);

                // what UpdatingWindow does with the queued file
                var downloaded = TestProgram.Wait<Communicator.FileDownloadResult>(done => Communicator.DownloadFile(download, progress => { }, done));
                Assert.Equal(Communicator.FileDownloadResult.Successful, downloaded);
                Zip.UnpackAndDelete(download.AbsoluteDestinationPath);

                var updateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotor App 2.0", "tempUpdateData");
                Assert.Equal("new client", File.ReadAllText(Path.Combine(updateFolder, "Prinotor App 2.0.exe")));
                Assert.Equal("new library", File.ReadAllText(Path.Combine(updateFolder, "lib", "Util.dll")));
                Assert.False(File.Exists(download.AbsoluteDestinationPath));

                // the Updater's own new exe goes in place at the next start, also over a leftover of the last time
                var updater = Path.Combine(updateFolder, "Updater.exe");
                File.WriteAllText(updater, "old updater");
                File.WriteAllText(updater + "_new", "new updater");
                File.WriteAllText(updater + "_old", "older updater");
                FileSystem.ApplyNewFile(updater);
                Assert.Equal("new updater", File.ReadAllText(updater));
            }
        }
    }
}
