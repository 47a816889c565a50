/*
 * List row control that shows a CustomLocalContentItem's name with an icon chosen by its kind. A
 * file gets the icon taken from its path, and anything else gets the shared folder icon. The
 * caller sets Item and then calls Update to refresh the row. The fallback file image and the
 * folder image are loaded on first use and cached in static fields for all instances. Each layout
 * pass sets the label's right margin to the width of the right-hand buttons panel.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for CustomLocalContentItemControl.xaml
    /// </summary>
    public partial class CustomLocalContentItemControl : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Must be set before Update is called; while it is null, Update leaves the row unchanged.
        /// </summary>
        public CustomLocalContentItem Item;

        #endregion

        #region Private Properties

        private static System.Windows.Media.ImageSource defaultImageSource = null;
        private System.Windows.Media.ImageSource DefaultImageSource
        {
            get
            {
                if (defaultImageSource == null)
                {
                    defaultImageSource = Shared.Images.SourceForImageName("file_default.png");
                }

                return defaultImageSource;
            }
        }

        private static System.Windows.Media.ImageSource folderImageSource = null;
        private System.Windows.Media.ImageSource FolderImageSource
        {
            get
            {
                if (folderImageSource == null)
                {
                    folderImageSource = Shared.Images.SourceForImageName("default_folder.png");
                }

                return folderImageSource;
            }
        }

        #endregion

        #region Lifecycle

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLocalContentItemControl"/> class.
        /// </summary>
        public CustomLocalContentItemControl()
        {
            this.InitializeComponent();

            nameLabel.FontSize = Shared.Dimensions.LocalContentItemFontSize;
            nameLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorPrimary);
        }

        #endregion


        #endregion

        #region API
        #region Public Functions

        public void Update()
        {
            if (Item != null)
            {
                // The name is set for every kind of item before the icon is chosen.
                nameLabel.Text = Item.Name;

                var file = Item as CustomLocalContentFile;
                if (file != null)
                {
                    // A null FilePath is passed as an empty string, and if no icon comes back, the
                    // cached default file image is used instead.
                    var source = ImageExtensions.IconImageSourceFromFile(file.FilePath ?? "");
                    if (source == null)
                    {
                        source = DefaultImageSource;
                    }

                    icon.Source = source;
                }
                else
                {
                    // Any item that is not a CustomLocalContentFile, not only a folder, gets the
                    // folder icon.
                    icon.Source = FolderImageSource;
                }
            }
        }

        #endregion
        #endregion

        #region UI

        /// <summary>
        /// Thickness is a value type, so the margin is copied, edited and written back for the
        /// change to take effect.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            var nameLabelMargin = nameLabel.Margin;
            nameLabelMargin.Right = rightButtonsStackPanel.ActualWidth;
            nameLabel.Margin = nameLabelMargin;
        }

        #endregion
    }
}
