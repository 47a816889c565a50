using System;
using System.Collections.Generic;
using System.IO;
using BribeRen;
using BribeRen.Model;
using BribeRen.UsageTracking;
using Xunit;

namespace Tests
{
    public class NavigatedPageTests : ProgramTest
    {
        [Fact]
        public void TheNavigatedPageIsFoundByItsFileAndItsShowEventQueued()
        {
            Database.AddEntity(new Category { Id = 21, Title = "Fenster", FileReference = "pages/fenster.html" });
            Database.AddEntity(new Product { Id = 22, Title = "Dreh-Kipp", FileReference = "pages/Dreh Kipp ü.html" });
            var queued = new List<string>();
            UsageTracker.Provider.EventQueued += (provider, name, parameters) => queued.Add(name + " " + parameters["id"]);

            // MainWindow.NavigateToFile navigates to new Uri(path).ToString(); the view's LoadingFrame hands new Uri(url.AbsoluteUri).ToString() to HandleNavigationStarted
            Func<string, string> navigatedAddress = file => new Uri(new Uri(new Uri(Path.Combine(Shared.Config.HtmlFolderPath, file)).ToString()).AbsoluteUri).ToString();
            var page = Database.FindPageWithUrl(navigatedAddress(Path.Combine("pages", "Dreh Kipp ü.html")));
            Assert.IsType<Product>(page);
            Assert.Equal(22, page.Id);
            Assert.Null(Database.FindPageWithUrl(navigatedAddress("index.html")));

            Database.TrackShow(page);
            Assert.Equal(new[] { "Show_Product 22" }, queued);
        }
    }
}
