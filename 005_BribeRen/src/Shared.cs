/*
 * Gives the whole app one place for configuration, keys, colors, strings, dimensions, images,
 * fonts and UI controls, each a settable static property; Session reads Shared.Config and
 * Shared.Keys for its paths, delays and encryption keys.
 */
using System.Windows;
using System.Windows.Media;
using BribeRen.Communication;
using BribeRen.Model;
using BribeRen.UIControls;
using BribeRen.UsageTracking;

namespace BribeRen
{
    public static class Shared
    {
        public static Config Config { get; set; }
        public static Keys Keys { get; set; }
        public static Colors Colors { get; set; }
        public static Strings Strings { get; set; }
        public static Dimensions Dimensions { get; set; }
        public static Images Images { get; set; }
        public static Fonts Fonts { get; set; }
        public static UIControls.UIControls UIControls { get; set; }
    }
}
