/*
 * Modal dialog for entering a folder name, used either to create a folder or to rename one,
 * depending on Mode. Mode and InitialFolderName must be set before the window loads, because the
 * Loaded handler reads them to choose the captions and prefill the text box. OK, or Enter while OK
 * is enabled, sets DialogResult to true, which closes the dialog; the caller then reads the name
 * from the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for CustomLocalContentCreateFolderWindow.xaml
    /// </summary>
    public partial class CustomLocalContentCreateFolderWindow : Window
    {
        #region Enums

        public enum PurposeMode { CreateNew, Rename };

        #endregion

        #region Public Members

        /// <summary>
        /// Read only once, when the window loads; changing it afterwards has no effect on the
        /// captions.
        /// </summary>
        public PurposeMode Mode;
        #endregion

        #region Public Members

        /// <summary>
        /// Prefilled into the text box on load; an empty value leaves OK disabled until the user
        /// types.
        /// </summary>
        public string InitialFolderName = "";

        #endregion

        #region Lifecycle

        #region Constructors

        public CustomLocalContentCreateFolderWindow()
        {
            InitializeComponent();

            Loaded += (s, a) =>
            {
                if (Mode == PurposeMode.CreateNew)
                {
                    okButton.Content = StringLocalization.Localized("ClcAddFolder");
                    folderNameLabel.Content = StringLocalization.Localized("ClcNewFolderNameLabel");
                    Title = StringLocalization.Localized("ClcCreateFolderWindowTitle");
                }
                else if (Mode == PurposeMode.Rename)
                {
                    okButton.Content = StringLocalization.Localized("ClcRenameFolder");
                    folderNameLabel.Content = StringLocalization.Localized("ClcRenameFolderNameLabel");
                    Title = StringLocalization.Localized("ClcRenameFolderWindowTitle");
                }

                folderNameTextBox.Text = InitialFolderName;
                folderNameTextBox.Focus();
                // The whole initial name is selected so that typing replaces it.
                folderNameTextBox.SelectAll();

                UpdateOkButton();

                folderNameTextBox.KeyDown += (sender, args) =>
                {
                    // Checking okButton.IsEnabled keeps Enter from accepting a name that the
                    // length rule rejects.
                    if (((args.Key == Key.Enter) || (args.Key == Key.Return)) && okButton.IsEnabled)
                    {
                        DialogResult = true;
                    }
                };


                folderNameTextBox.TextChanged += (sender, args) =>
                    {
                        UpdateOkButton();
                    };

                icon.Source = Shared.Images.SourceForImageName("default_folder.png");
            };
        }

        #endregion Constructors

        #endregion Lifecycle

        #region API

        #region Private Functions

        private void UpdateOkButton()
        {
            int textLength = folderNameTextBox.Text.Length;
            // OK is enabled only for 1 to MaxLength characters; for example, with a MaxLength of
            // 50, an empty box or a 51-character paste disables it.
            okButton.IsEnabled = (textLength > 0) && (textLength <= folderNameTextBox.MaxLength);
        }

        #endregion

        #endregion

        #region UI

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion
    }
}
