/*
 * Summarizes a finished update by listing the session's new and changed remarks as titled sections
 * in a rich text box. The text is built once, in the constructor. Every way of closing the window
 * clears the main window's queued follow-up dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BribeRen.Model;
using Util;

namespace BribeRen.UI
{
    public partial class UpdateCompletedWindow : Window
    {
        public UpdateCompletedWindow()
        {
            InitializeComponent();
            
            FontFamily = Shared.Fonts.DefaultFontFamily;
            Background = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.windowColorBackground);
            MinWidth = Shared.Dimensions.ModalWindowWidth;
            titleLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorPrimary);
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            richTextBox.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorSecondary);

            richTextBox.FontSize = Shared.Dimensions.GeneralTextFontSize;

            SourceInitialized += (sender, args) => this.HideTitleButtons();

            closeButton.SetupAsTextButton();
            closeButton.MouseDown += (s, args) => Close();

            // Clearing the follow-up dialog in the Closing event, rather than in the close
            // button's handler, also covers any other path that closes the window.
            Closing += (sender, args) =>
            {
                MainWindow.Instance.NextDialogToOpen = null;
            };

            UpdateText();
        }

        /// <summary>
        /// Adds nothing when the list is empty, so a section with no entries gets no title either.
        /// Each remark becomes one bullet line. For example, Name "A" with Note "x" gives "• A: x",
        /// and a blank note gives just "• A". All lines go into a single Run in the strong color,
        /// under a title paragraph in the default color.
        /// </summary>
        void AddRemarksBlock(string title, List<Model.Remark> remarks)
        {
            if (remarks.Count > 0)
            {
                var paragraphTitle = new Paragraph();
                paragraphTitle.Inlines.Add(new Run(title));

                var paragraph = new Paragraph();
                var runBuilder = new StringBuilder();
                foreach (var remark in remarks)
                {
                    runBuilder.Append(string.Format("• {0}", remark.Name));
                    if (!remark.Note.IsNullOrWhiteSpace())
                    {
                        runBuilder.Append(string.Format(": {0}", remark.Note));
                    }
                    runBuilder.Append(Environment.NewLine);
                }

                paragraph.Inlines.Add(new Run(runBuilder.ToString()) { Foreground = new SolidColorBrush(Shared.Colors.strongColor) });

                richTextBox.Document.Blocks.Add(paragraphTitle);
                richTextBox.Document.Blocks.Add(paragraph);
            }
        }

        void UpdateText()
        {
            // Clearing first removes any content the document started with, so only the remark
            // sections remain.
            richTextBox.Document.Blocks.Clear();
            // New entries are always added before changed entries, so that section appears first.
            AddRemarksBlock("NewEntries".Localized(), Session.RemarksNew);
            AddRemarksBlock("ChangedEntries".Localized(), Session.RemarksChanged);
        }
    }
}
