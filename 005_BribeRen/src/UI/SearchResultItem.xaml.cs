/*
 * A clickable search-result row. The caller sets Title, Icon, FilePath and Entity, and a
 * mouse-down anywhere on the item calls Open. Open records the entity with Database.TrackShow,
 * then navigates the main window to FilePath if that file exists on disk. Failing that, it
 * requests a dynamic file when the entity is an Asset; any other entity opens nothing.
 */
using System.Windows;
using System.Windows.Input;
using BribeRen;
using BribeRen.Model;

namespace BribeRen.UI
{
    using System.Windows.Controls;
    public partial class SearchResultItem : UserControl
    {
        string _title = null;
        public string Title {
            get {
                return _title; 
            }
            set {
                   _title = value;
                   // Underscores are doubled because a WPF Label treats a single underscore as an
                   // access-key marker: "A_B" becomes "A__B" and displays as "A_B" instead of
                   // "AB".
                   titleLabel.Content = value.DoubleUnderscores();
            }
        }

        public System.Windows.Media.ImageSource Icon {
            get { return icon.Source; } set { icon.Source = value; }
        }

        public string FilePath { get; set; }
        public Entity Entity { get; set; }
        public SearchResultItem()
        {
            InitializeComponent();
            titleLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            titleLabel.FontSize = Shared.Dimensions.GeneralTextFontSize;

            // Any mouse button triggers Open, not only the left one.
            this.MouseDown += delegate(object sender, MouseButtonEventArgs args)
            {
                Open();
            };
        }

        /// <summary>Opens the page or document the item names: on a click on the item, or when it is chosen in the search results.</summary>
        public void Open()
        {
            // The show is tracked before any check, so it is recorded even when neither branch
            // below opens anything.
            Database.TrackShow(this.Entity);

            // The file's existence is checked at click time, so a path that was valid when the
            // item was built but has since been deleted falls through to the Asset branch.
            if (!string.IsNullOrWhiteSpace(this.FilePath) && new System.IO.FileInfo(FilePath).Exists)
            {
                MainWindow.Instance.NavigateToFile(FilePath);
            }
            else if (this.Entity is Asset)
            {
                MainWindow.Instance.RequestDynamicFile(this.Entity as Asset);
            }
        }
    }
}
