/*
 * List row control that shows either an AssetMailList or a MailAttachment held in Item, with an
 * icon and a name label. The caller sets Item and then calls Update, which picks the icon and text
 * by the item's runtime type; an item of any other type leaves the row as it was. Both icons are
 * loaded on first use and cached in static fields shared by every instance. After each layout
 * pass, the label's right margin is set to the width of the right-hand buttons panel so the name
 * does not run under the buttons.
 */
using System;

using System.Windows.Controls;

using BribeRen.Model;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for AssetMailListItemControl.xaml
    /// </summary>
    public partial class AssetMailListItemControl : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Must be set before Update is called; while it is null, Update does nothing.
        /// </summary>
        public AutoincrementEntity Item;

        #endregion

        #region Private Properties

        /// <summary>
        /// Static cache filled on the first read of DefaultImageSource, so the image is loaded once
        /// for all rows.
        /// </summary>
        private static System.Windows.Media.ImageSource defaultImageSource = null;
        private System.Windows.Media.ImageSource DefaultImageSource
        {
            get
            {
                if (defaultImageSource == null)
                {
                    defaultImageSource = Shared.Images.SourceForImageName("file_default_aml.png");
                }

                return defaultImageSource;
            }
        }

        private static System.Windows.Media.ImageSource mailImageSource = null;
        private System.Windows.Media.ImageSource MailImageSource
        {
            get
            {
                if (mailImageSource == null)
                {
                    mailImageSource = Shared.Images.SourceForImageName("button_icon_collect.png");
                }

                return mailImageSource;
            }
        }

        #endregion

        #region Lifecycle

        #region Constructors

        public AssetMailListItemControl()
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
                // The as-casts yield null for a non-matching type, so only the branch for the
                // item's actual type runs.
                var assetMailList = Item as AssetMailList;
                var mailAttachment = Item as MailAttachment;
                if (assetMailList != null)
                {
                    icon.Source = MailImageSource;
                    nameLabel.Text = assetMailList.Title;
                }
                else if (mailAttachment != null)
                {
                    icon.Source = DefaultImageSource;
                    nameLabel.Text = mailAttachment.AssetFileName;
                }
            }
        }

        #endregion
        #endregion

        #region UI

        /// <summary>
        /// Thickness is a value type, so the margin is copied, edited and assigned back; changing a
        /// copy alone would not move the label.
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
