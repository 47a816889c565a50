using System.IO;
using System.Linq;
using BribeRen;
using Xunit;

namespace Tests
{
    public class LocalContentTests : ProgramTest
    {
        public LocalContentTests()
        {
            CustomLocalContentManager.Shared = new CustomLocalContentManager();
        }

        /// <summary>Reads the saved tree as a new start of the program would.</summary>
        private static CustomLocalContentFolder Loaded()
        {
            var manager = new CustomLocalContentManager();
            manager.Load();
            return manager.Root;
        }

        [Fact]
        public void AFolderWithAFileIsSavedAndLoadedAsTheSameTree()
        {
            var root = CustomLocalContentManager.Shared.Root;
            root.AddFolder("Angebote");
            var folder = (CustomLocalContentFolder)root.Items[0];
            var filePath = Path.Combine(Shared.Config.UserFolderPath, "Preisliste 2024.xlsx");
            folder.AddFile(filePath, "Preisliste 2024.xlsx");
            CustomLocalContentManager.Shared.Save();

            var loaded = Loaded();
            Assert.True(loaded.IsRoot);
            var loadedFolder = Assert.IsType<CustomLocalContentFolder>(Assert.Single(loaded.Items));
            Assert.Equal("Angebote", loadedFolder.Name);
            Assert.Same(loaded, loadedFolder.ParentFolder);
            var loadedFile = Assert.IsType<CustomLocalContentFile>(Assert.Single(loadedFolder.Items));
            Assert.Equal(new[] { "Preisliste 2024.xlsx", filePath }, new[] { loadedFile.Name, loadedFile.FilePath });
            Assert.Same(loadedFolder, loadedFile.ParentFolder);

            // the control's trash button removes the item and saves
            folder.Items[0].Remove();
            CustomLocalContentManager.Shared.Save();

            Assert.Empty(((CustomLocalContentFolder)Loaded().Items.Single()).Items);
        }
    }
}
