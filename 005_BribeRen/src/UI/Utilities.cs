using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BribeRen.UI
{
    public static class Utilities
    {
        /// <summary>
        /// True when a web view shows nothing yet: no address or about:blank.
        /// </summary>
        public static bool IsBlank(Uri uri)
        {
            return uri == null || uri.AbsoluteUri == "about:blank";
        }
    }

    public static class ImageExtensions
    {
        /// <summary>
        /// The icon Windows shows for the file, or null when there is none (the caller then uses its default icon).
        /// </summary>
        public static ImageSource IconImageSourceFromFile(this string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (var icon = Icon.ExtractAssociatedIcon(path))
            {
                return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
