/*
 * Extension methods style a WPF Label as a text button. They set the shared button font size, pass
 * the content through StringLocalization.Localized and add a background image brush stretched to
 * fill; the overload sets the text first and then applies the same styling.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace BribeRen.UI
{
    public static class LabelSetupAsTextButton
    {
        public static void SetupAsTextButton(this Label label)
        {
            label.FontSize = Shared.Dimensions.ButtonFontSize;
            // `as` gives null when the content isn't a string, so non-text content reaches
            // Localized as null.
            label.Content = StringLocalization.Localized(label.Content as string);
            ImageBrush background = Shared.Images.TextButtonBgImageSource.ToImageBrush();
            background.Stretch = Stretch.Fill;
            label.Background = background;
        }

        public static void SetupAsTextButton(this Label label, string text)
        {
            // The given text still goes through Localized, because the parameterless overload
            // localizes whatever content it finds.
            label.Content = text;
            label.SetupAsTextButton();
        }
    }
}
