using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BribeRen.UI
{
    /// <summary>
    /// A text box that shows a placeholder text in a second text box while it is empty.
    /// </summary>
    public abstract class BaseBoxWithPlaceholder : UserControl
    {
        private string placeholder;
        private Color placeholderColor = System.Windows.Media.Colors.Gray;

        protected abstract Control BaseBox();

        protected abstract TextBox PlaceholderTextBox();

        public virtual string Text { get; set; }

        public virtual int MaxLength { get; set; }

        public string Placeholder
        {
            get { return placeholder; }
            set
            {
                placeholder = value;
                PlaceholderTextBox().Text = value;
            }
        }

        public Color PlaceholderColor
        {
            set
            {
                placeholderColor = value;
                PlaceholderTextBox().Foreground = new SolidColorBrush(value);
            }
        }

        public Color TextColor
        {
            set { BaseBox().Foreground = new SolidColorBrush(value); }
        }

        public bool PlaceholderActive()
        {
            return string.IsNullOrEmpty(Text);
        }

        protected void HandleChangedText()
        {
            PlaceholderTextBox().Visibility = PlaceholderActive() ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Draws attention to the box: the placeholder fades from the error color (negativeSearchFilter)
        /// or the strong color back to its own color.
        /// </summary>
        public void Flash(bool negativeSearchFilter)
        {
            var color = negativeSearchFilter ? Shared.Colors.textColorError : Shared.Colors.strongColor;
            var brush = new SolidColorBrush(color);
            PlaceholderTextBox().Foreground = brush;
            brush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(color, placeholderColor, TimeSpan.FromSeconds(1)));
            BaseBox().Focus();
        }
    }
}
