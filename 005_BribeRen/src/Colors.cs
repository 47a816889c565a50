/*
 * Abstract WPF colour palette whose concrete values subclasses supply. The main-window background
 * falls back to the window background unless overridden. The extension method wraps any Color in a
 * new SolidColorBrush.
 */
using System.Windows.Media;

namespace BribeRen
{
    public abstract class Colors
    {
        public abstract Color windowColorBackground { get; }
        public abstract Color textColorPrimary { get; }
        public abstract Color textColorSecondary { get; }
        public abstract Color lightColor { get; }
        public abstract Color strongColor { get; }
        public abstract Color textColorError { get; }
        public abstract Color inputTextFieldBackground { get; }
        public abstract Color colorPrimary { get; }

        public virtual Color mainWindowColorBackground { get { return windowColorBackground; } }

        protected virtual Color ColorFromHexString(string s) 
        {
            // Accepts any string ColorConverter parses, such as "#RRGGBB" or named colours. An
            // unrecognised string throws instead of returning a default.
            return (Color)ColorConverter.ConvertFromString(s);
        } 
    }

    public static class ColorToSolidColorBrush
    {
        public static SolidColorBrush ToSolidColorBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }
    }
}
