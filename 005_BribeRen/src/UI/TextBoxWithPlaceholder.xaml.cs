/*
 * A plain-text variant of BaseBoxWithPlaceholder. It gives the base class its inner text box and
 * placeholder text box, and maps Text and MaxLength onto the inner box. The base HandleChangedText
 * runs once at construction and again on every TextChanged event.
 */
using System.Windows.Controls;
using System.Windows.Media;


namespace BribeRen.UI
{
    public partial class TextBoxWithPlaceholder : BaseBoxWithPlaceholder
    {
        public TextBoxWithPlaceholder() 
        {
            InitializeComponent();
            // Runs once up front, because TextChanged only fires on later edits.
            HandleChangedText();
            this.textBox.TextChanged += (sender, args) => HandleChangedText();
        }

        protected override Control BaseBox()
        {
            return this.textBox;
        }

        protected override TextBox PlaceholderTextBox()
        {
            return this.placeholderTextBox;
        }

        public override string Text
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        }

        public override int MaxLength { 
            get { return textBox.MaxLength; } 
            set { textBox.MaxLength = value; } 
        }

        /// <summary>
        /// The brush goes on the inner box returned by BaseBox, not on this user control, so the
        /// control's own background is unchanged.
        /// </summary>
        public void SetBackgroundColor(System.Windows.Media.Color color)
        {
            this.BaseBox().Background = new System.Windows.Media.SolidColorBrush(color);
        }
    }
}
