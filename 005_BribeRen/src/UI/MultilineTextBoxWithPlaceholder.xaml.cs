/*
 * Multi-line text box with a placeholder: it hands the base class its inner text box and its
 * placeholder box, and forwards Text to the inner box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BribeRen.UI {
	/// <summary>
	/// Interaction logic for MultilineTextBoxWithPlaceholder.xaml
	/// </summary>
	public partial class MultilineTextBoxWithPlaceholder : BaseBoxWithPlaceholder {
		public MultilineTextBoxWithPlaceholder() {
			InitializeComponent();
			// Runs the change handling once for the initial text, because the handler is only
			// subscribed afterwards.
			HandleChangedText();
			textBox.TextChanged += (sender, args) => HandleChangedText();
		}

		
		#region overrides
		protected override Control BaseBox() {
			return textBox;
		}

		protected override TextBox PlaceholderTextBox() {
			return placeholderTextBox;
		}
		#endregion

		#region public functions
		public override string Text {
			get {return textBox.Text;}
			set {textBox.Text = value;}
		}

		public void SetBackgroundColor(System.Windows.Media.Color color) {
			this.BaseBox().Background = new SolidColorBrush(color);
		}
		#endregion
	}
}
