/*
 * Rich text box that turns typed text into inline tokens. On every text change, and on Return, the
 * text of the run before the caret is passed to TokenMatcher. Any non-null object it returns
 * replaces that text with a ContentPresenter rendered through TokenTemplate. Return is consumed,
 * so it never starts a new paragraph, and the paragraph's top padding switches between two values
 * as tokens are added or the text is cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;

namespace BribeRen.UI
{
    public class TokenizingControl : RichTextBox
    {
        public DataTemplate TokenTemplate
        {
            get { return (DataTemplate) this.GetValue(TokenTemplateProperty); }
            set { this.SetValue(TokenTemplateProperty, value); }
        }

        /// <summary>
        /// Receives the run text before the caret and whether Return was pressed; returning null
        /// leaves the text as typed.
        /// </summary>
        public Func<string, bool, object> TokenMatcher { get; set; }

        public static readonly DependencyProperty TokenTemplateProperty =
            DependencyProperty.Register("TokenTemplate", typeof (DataTemplate), typeof (TokenizingControl));

        public TokenizingControl()
        {
            this.TextChanged += OnTokenTextChanged;
            this.PreviewKeyDown += OnKeyDown;
            this.VerticalContentAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// PreviewKeyDown fires before the RichTextBox handles the key, so handling Return here
        /// stops it from inserting a line break.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                examineTokenText(true);
                e.Handled = true;
            }
        }

        void OnTokenTextChanged(object sender, TextChangedEventArgs e)
        {
            examineTokenText(false);
        }

        void examineTokenText(bool enterPressed) {
            // Only the text of the current run before the caret is examined, not the whole
            // document; it can be null or empty, for example at the start of a run.
            var text = this.CaretPosition.GetTextInRun(LogicalDirection.Backward);

            // Empty text resets the caret and the padding, and the matcher is still called
            // afterwards with that same null or empty text.
            if (text == null || text == "")
            {
                this.resetTokenField();
            }

            if (this.TokenMatcher != null)
            {

                var token = this.TokenMatcher(text, enterPressed);
                if (token != null)
                {
                    this.ReplaceTextWithToken(text, token);
                }
            }
        }

        void resetTokenField() {
            var p = this.CaretPosition.Paragraph;
            if (p != null) {
                resetCaretInsertPosition();

                /* Undo the effects of adding tokens.
                 */
                if (p.Inlines.Count == 1) {
                    p.Padding = new Thickness(0, 12, 0, 0);
                }
            }
        }

        void ReplaceTextWithToken(string inputText, object token)
        {
            // Detached while the inlines are edited, because those edits raise TextChanged and
            // would otherwise run the matcher again on half-updated content; it is attached again
            // at the end.
            this.TextChanged -= OnTokenTextChanged;
            var paragraph = this.CaretPosition.Paragraph;
            // Picks the first Run in the caret's paragraph whose text ends with the input; if none
            // matches, nothing is changed.
            var run = paragraph.Inlines.FirstOrDefault(inline =>
              {
                  var run2 = inline as Run;
                  return run2 != null && run2.Text.EndsWith(inputText);
              })
            as Run;

            if (run != null)
            {
                var tokenContainer = this.CreateTokenContainer(inputText, token);

                paragraph.Inlines.InsertBefore (run, tokenContainer);
                paragraph.Padding = new Thickness(0, 1, 0, 0);

                // When the run holds only the input, it is dropped; otherwise it is replaced by a
                // new run holding the text after the first occurrence of the input. For run "ab
                // foo" and input "foo", IndexOf gives 3, so index is 3+3=6 and the new run holds
                // the empty remainder.
                if (run.Text == inputText)
                {
                    paragraph.Inlines.Remove(run);
                    resetCaretInsertPosition();
                }
                else
                {
                    int index = run.Text.IndexOf(inputText) + inputText.Length;
                    var textEnd = new Run(run.Text.Substring(index));

                    paragraph.Inlines.InsertAfter (run, textEnd);
                    paragraph.Inlines.Remove(run);

                    resetCaretInsertPosition();
                }
            }
            this.TextChanged += OnTokenTextChanged;
        }

        InlineUIContainer CreateTokenContainer(string inputText, object token) {
            var contentPresenter = new ContentPresenter
            {
                Content = token,
                ContentTemplate = this.TokenTemplate
            };

            return new InlineUIContainer(contentPresenter)
            {
                BaselineAlignment = BaselineAlignment.Center
            };
        }

        void resetCaretInsertPosition() {
            this.CaretPosition = CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            this.CaretPosition.InsertTextInRun("");
        }

        /// <summary>
        /// Counts only Paragraph blocks, and is true when the document has exactly one, whatever
        /// that paragraph contains.
        /// </summary>
        bool IsEmpty()
        {
            var documentStart = this.CaretPosition.DocumentStart;
            var documentEnd = this.CaretPosition.DocumentEnd;

            var blockCount = this.Document.Blocks.OfType<Paragraph>().Count();
            if (blockCount == 1)
                return true;

            return false;
        }
    }
}
