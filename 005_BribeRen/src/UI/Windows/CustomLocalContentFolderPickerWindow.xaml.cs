/*
 * Dialog that lists the top-level folders of the shared custom local content and reports the
 * chosen one through FolderSelectionConfirmed. On Loaded it reloads the content manager and adds
 * the name of each root folder to the list box, skipping plain files. Confirming rebuilds the same
 * filtered list of root folders and uses the list box index into it, so the root items must not
 * change between loading and confirming. An out-of-range index, such as -1 with nothing selected,
 * is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Util;

namespace BribeRen.UI
{
    ///<summary>
    ///Interaction logic for CustomLocalContentFolderPickerWindow.xaml
    ///</summary>
    public partial class CustomLocalContentFolderPickerWindow : Window
    {
        #region Public Members

        /// <summary>
        /// This is the function that is called when the user confirms a folder. The argument is the selected folder.
        /// </summary>
        public Action<CustomLocalContentFolder> FolderSelectionConfirmed = null;

        #endregion

        #region Lifecycle

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLocalContentFolderPickerWindow"/> class.
        /// </summary>
        public CustomLocalContentFolderPickerWindow()
        {
            this.InitializeComponent();

            Loaded += (s, a) =>
              {
                  Title = StringLocalization.Localized("ClcAddToFolderWindowTitle");
                  listLabel.Content = StringLocalization.Localized("ClcAddToFolderListLabel");
                  okButton.Content = StringLocalization.Localized("ClcAddToFolderButton");

                  // setup the list view
                  CustomLocalContentManager.Shared.Load();
                  // Only root-level items are shown, so folders nested deeper are never offered.
                  foreach (var file in CustomLocalContentManager.Shared.Root.Items)
                  {
                      var folder = file as CustomLocalContentFolder;

                      // only support folders
                      if (folder != null)
                      {
                          string name = folder.Name;

                          listBox.Items.Add(name);
                      }
                  }

                  // OK is enabled only while a row is selected.
                  listBox.SelectionChanged += (sender, args) =>
                    {
                        UpdateOkButton();
                    };
              };
        }

        #endregion Constructors

        #endregion Lifecycle

        #region API

        #region Private Functions

        private void UpdateOkButton()
        {
            okButton.IsEnabled = listBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Confirms the currently selected folder of the list.
        /// </summary>
        private void ConfirmSelectedFolder()
        {
            int selectedIndex = listBox.SelectedIndex;
            // Filtering with the same type test as Loaded keeps this list in row order; for
            // example, root items [file, A, B] give rows A and B, and index 1 maps to B.
            List<CustomLocalContentItem> files = CustomLocalContentManager.Shared.Root.Items.Where(item => item is CustomLocalContentFolder).ToList();
            if (selectedIndex >= 0 && selectedIndex < files.Count)
            {
                CustomLocalContentItem file = files[selectedIndex];
                var folder = file as CustomLocalContentFolder;
                if (folder != null)
                {
                    if (FolderSelectionConfirmed != null)
                    {
                        FolderSelectionConfirmed(folder);
                    }
                }
            }
            else
            {
                // Nothing is reported to the caller in this case; the callback is not invoked.
                Log.WriteLine(string.Format("invalid index: {0}. number of root folders: {1}.", selectedIndex, files.Count));
            }
        }

        #endregion

        #endregion

        #region UI

        /// <summary>
        /// Confirmation does not close the window; the callback decides what happens next.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ConfirmSelectedFolder();
        }

        private void ListBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConfirmSelectedFolder();
        }
        #endregion
    }
}
