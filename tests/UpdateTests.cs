using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BribeRen;
using BribeRen.Communication;
using BribeRen.Model;
using Util;
using Xunit;

namespace Tests
{
    public class UpdateTests : ProgramWithBackend
    {
        private string UpdateResponse(string assetId)
        {
            return "{\"data\":{\"deleted\":[\"3\"]," +
                "\"asset\":[{\"id\":" + assetId + ",\"name\":\"Preisliste\",\"file_reference\":\"docs/preise.pdf\",\"file_length\":2048,\"md5_checksum\":\"abc\"}]," +
                "\"page\":[{\"id\":21,\"type\":\"product_category\",\"title\":\"Fenster\",\"file_reference\":\"pages/fenster.html\",\"product_category_id\":0}," +
                "{\"id\":22,\"type\":\"product\",\"title\":\"Dreh-Kipp\",\"file_reference\":\"pages/drehkipp.html\",\"product_category_id\":21,\"guid\":\"G-22\"}," +
                "{\"id\":23,\"type\":\"item\",\"title\":\"Griff\",\"file_reference\":\"pages/griff.html\",\"item_id\":0}]," +
                "\"remarks\":{\"new\":[{\"type\":\"product\",\"name\":\"Dreh-Kipp\",\"remark\":\"neu im Sortiment\"}],\"changed\":[]}," +
                "\"files\":{\"views\":\"files/views.zip\",\"views_length\":300,\"assets\":\"files/docs.zip\",\"assets_length\":400,\"imprint\":\"files/impressum.html\"," +
                "\"additional_files\":[{\"name\":\"files/extra.css\",\"length\":50}]}," +
                "\"update\":\"2026-12-01T10:00:00Z\"," +
                "\"bootstrap\":{\"version\":\"5\",\"public_file_url\":\"" + backend.Url + "/files/template.zip\",\"file_length\":100}}}";
        }

        private Communicator.UpdateResult Update(bool userAgreesToWipe)
        {
            return TestProgram.Wait<Communicator.UpdateResult>(done => Communicator.Update(() => userAgreesToWipe, done));
        }

        [Fact]
        public void AnUpdateStoresTheNewEntriesDeletesTheRemovedOnesAndQueuesTheWebTemplate()
        {
            var oldFile = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Path.Combine(Shared.Config.HtmlFolderPath, "docs", "old.pdf"));
            File.WriteAllText(oldFile, "old");
            Database.AddEntity(new Asset { Id = 3, Name = "Alt", FileReference = "docs/old.pdf" });
            backend.On("POST /v3/clients/update", 200, UpdateResponse("11"));

            Assert.Equal(Communicator.UpdateResult.Successful, Update(false));

            Assert.Equal(new long[] { 11 }, Database.GetEntities<Asset>().Select(a => a.Id));
            Assert.Equal(2048, Database.GetEntityWithKey<Asset>(11).FileLength);
            Assert.Equal("Fenster", Database.GetEntityWithKey<Category>(21).Title);
            Assert.Equal("G-22", Database.GetEntityWithKey<Product>(22).Guid);
            Assert.Equal("Griff", Database.GetEntityWithKey<Item>(23).Title);
            Assert.False(File.Exists(oldFile));
            Assert.Equal("neu im Sortiment", Session.RemarksNew.Single().Note);

            // the update's files from the backend into the html folder (once, whatever length a second answer gives), and the web template
            DownloadOperationList.Add(new FileDownloadInfo { SourcePath = "files/views.zip", SourceType = FileDownloadInfo.FileType.PublicRelative, Length = 301 });
            var queued = new List<FileDownloadInfo>();
            for (; DownloadOperationList.Count > 0; DownloadOperationList.Remove(queued.Last()))
            {
                queued.Add(DownloadOperationList.First);
            }
            var files = queued.Where(file => file.SourceType == FileDownloadInfo.FileType.PublicRelative && file.Operation == FileDownloadInfo.OperationType.Update).ToList();
            Assert.Equal(new[] { "files/docs.zip 400", "files/extra.css 50", "files/impressum.html 0", "files/views.zip 300" },
                files.Select(file => file.SourcePath + " " + file.Length).OrderBy(file => file));
            Assert.All(files, file => Assert.Equal(Path.Combine(Shared.Config.HtmlFolderPath, Path.GetFileName(file.SourcePath)), file.AbsoluteDestinationPath));
            Assert.Equal("impressum.html", Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DynamicImpressumFileName));
            Assert.Equal(Path.Combine(Shared.Config.WebPagesFolderPath, "template.zip"), queued.Single(file => file.SourceType == FileDownloadInfo.FileType.WebTemplate).AbsoluteDestinationPath);

            // once UpdatingWindow has downloaded the files
            Database.SetGeneralValue(GeneralValue.Key.MandatoryUpdateAvailableSince, DateTime.Now.AddDays(-1));
            Session.ActionToPerformAfterUpdateFilesDownload();
            Assert.Equal("5", Database.GetGeneralReferenceValue<string>(GeneralValue.Key.WebTemplateVersion));
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate));
            Assert.Equal(DateTimeKind.Local, Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate).Value.Kind);
            Assert.Null(Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince));
        }

        [Fact]
        public void AFullUpdateAskedForByTheServerRunsOnlyWhenTheUserAgrees()
        {
            Database.AddEntity(new Asset { Id = 7, Name = "Alt", FileReference = "docs/alt.pdf" });
            backend.On("POST /v3/clients/update", request => request.Body.Contains("\"wipe_mediathek\": true")
                ? Tuple.Create(200, System.Text.Encoding.UTF8.GetBytes(UpdateResponse("12")), "application/json")
                : Tuple.Create(412, new byte[0], "application/json"));

            Assert.Equal(Communicator.UpdateResult.Canceled, Update(false));
            Assert.Equal(new long[] { 7 }, Database.GetEntities<Asset>().Select(a => a.Id));

            Assert.Equal(Communicator.UpdateResult.Successful, Update(true));
            Assert.Equal(new long[] { 12 }, Database.GetEntities<Asset>().Select(a => a.Id));
        }

        [Fact]
        public void TheOrderViewGetsItsPageOnceTheBestellfixFilesAreDownloaded()
        {
            backend.On("GET /Settings", 200, "{\"Waehrung\":\"EUR\"}");
            var script = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Path.Combine(Shared.Config.DataBestellfixFolderPath, "Scripts", "app.js"));
            File.WriteAllText(script, "var app;");

            Assert.Equal(Communicator.BestellfixUpdateResult.Successful,
                TestProgram.Wait<Communicator.BestellfixUpdateResult>(done => Communicator.BestellfixUpdate(done)));
            Assert.Equal("{\"Waehrung\":\"EUR\"}", Database.GetGeneralReferenceValue<string>(GeneralValue.Key.BestellfixSettings));

            // once UpdatingWindow has downloaded the files
            Session.ActionToPerformAfterBestellfixFilesDownload();
            Assert.Contains(new Uri(script).AbsoluteUri, File.ReadAllText(Path.Combine(Shared.Config.HtmlBestellfixFolderPath, "index.html")));
        }

        [Fact]
        public void ExpertPackagesAreQueuedOnceTheGeneratedUpdateIsReady()
        {
            backend.On("POST /v3/clients/expert", request => Tuple.Create(200, System.Text.Encoding.UTF8.GetBytes(
                request.Body.Contains("update_generate") ? "{\"status\":\"queued\",\"job_id\":\"J1\",\"poll_interval\":0}"
                : request.Body.Contains("\"job_id\": \"J1\"") ? "{\"status\":\"ready\",\"job_id\":\"J1\",\"expert_assets\":{\"url\":\"" + backend.Url + "/expert/assets.zip\",\"size\":10},\"expert_data\":{\"url\":\"" + backend.Url + "/expert/data.zip\",\"size\":20}}"
                : "{\"status\":\"job_not_found\"}"), "application/json"));

            var generated = TestProgram.Wait<Tuple<Communicator.ExpertUpdateResult, object>>(done =>
                Communicator.ExpertGenerateUpdate((result, data) => done(Tuple.Create(result, (object)data)), "anna@example.com", "secret"));
            Assert.Equal(Communicator.ExpertUpdateResult.Ready, generated.Item1);

            Communicator.AddExpertFilesToFileDownloadList((dynamic)generated.Item2);
            Assert.Equal(30, DownloadOperationList.TotalFileLength);
            Assert.Equal(2, DownloadOperationList.Count);
        }

        [Fact]
        public void DownloadsReportProgressAndFailWithAnErrorStatus()
        {
            var content = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            backend.On("GET /files/preise.pdf", 200, content, "application/pdf");
            var target = Path.Combine(Shared.Config.HtmlFolderPath, "docs", "preise.pdf");
            var progress = new List<float>();
            Func<string, Communicator.FileDownloadResult> download = url => TestProgram.Wait<Communicator.FileDownloadResult>(done =>
                Communicator.DownloadFile(new FileDownloadInfo { SourcePath = url, SourceType = FileDownloadInfo.FileType.PublicURL, AbsoluteDestinationPath = target },
                    progress.Add, done));

            Assert.Equal(Communicator.FileDownloadResult.Successful, download(backend.Url + "/files/preise.pdf"));
            Assert.Equal(content, File.ReadAllBytes(target));
            Assert.Equal(1f, progress.Last());

            Assert.Equal(Communicator.FileDownloadResult.ConnectionError, download(backend.Url + "/files/missing.pdf"));
        }

        [Fact]
        public void ADocumentOpensLocallyOnlyWhileItsFileMatchesTheChecksum()
        {
            var file = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Path.Combine(Shared.Config.HtmlFolderPath, "docs", "preise.pdf"));
            File.WriteAllText(file, "Preisliste 2024");
            var asset = new Asset { Id = 11, FileReference = "docs/preise.pdf", MD5Checksum = "stale" };
            Database.AddEntity(asset);
            Assert.False(AssetManager.CheckValidAssetLocally(asset));

            // the checksum the server knows for the asset
            backend.On("POST /v3/clients/assets/md5/11", 200, "{\"md5_checksum\":\"" + MD5Utils.GetMd5Hash(file) + "\"}");
            var answer = TestProgram.Wait<Dictionary<string, object>>(done =>
                Communicator.GetMD5Checksum(asset, (result, response) => done(response)));
            asset.MD5Checksum = (string)answer["md5_checksum"];

            Assert.True(AssetManager.CheckValidAssetLocally(asset));
            Assert.True(Database.GetEntityWithKey<Asset>(11).ValidFile);
        }
    }
}
