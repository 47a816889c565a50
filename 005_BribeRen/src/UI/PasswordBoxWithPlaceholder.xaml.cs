/*
 * A password-entry variant of BaseBoxWithPlaceholder. It gives the base class its inner box and
 * placeholder text box, and maps Text and MaxLength onto the inner box's Password and MaxLength.
 * The base HandleChangedText runs once at construction and again on every password change.
 */
using System.Windows.Controls;
using System.Windows.Media;


namespace BribeRen.UI
{
    public partial class PasswordBoxWithPlaceholder : BaseBoxWithPlaceholder
    {
        public PasswordBoxWithPlaceholder() 
        {
            InitializeComponent();
            // Runs once up front, because PasswordChanged only fires on later edits.
            HandleChangedText();
            this.textBox.PasswordChanged += (sender, args) => HandleChangedText();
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
            // Text reads and writes the password as a plain string, so callers get the entered
            // secret unmasked.
            get { return this.textBox.Password; }
            set { this.textBox.Password = value; }
        }

        public override int MaxLength
        {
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
