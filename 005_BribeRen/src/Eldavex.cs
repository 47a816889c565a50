using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows.Media;
using BribeRen.UsageTracking;

namespace BribeRen {
    /// <summary>
    /// The Eldavex brand of the app. Values the code cannot know (backend addresses, app token,
    /// keys) come from the app's settings file (App.config, appSettings).
    /// </summary>
    public static class Eldavex {
        /// <summary>
        /// Creates the brand's objects and hands them to Shared and to the usage tracking.
        /// </summary>
        public static void Setup() {
            Shared.Config = new EldavexConfig();
            Shared.Keys = new EldavexKeys();
            Shared.Dimensions = new Dimensions();
            Shared.Strings = new Strings();
            Shared.UIControls = new UIControls.UIControls();
            UsageTracker.Provider = new SicUsageTracker(Setting("UsageTrackingUrl"));
        }

        /// <summary>
        /// The brand's look (WPF colors, fonts and images), apart from Setup because only a WPF runtime can load them.
        /// </summary>
        public static void SetupAppearance() {
            Shared.Colors = new EldavexColors();
            Shared.Fonts = new EldavexFonts();
            Shared.Images = new Images();
        }

        internal static string Setting(string name) {
            return ConfigurationManager.AppSettings[name];
        }
    }

    public class EldavexConfig : Config {
        public override string HubBaseUrl { get { return Eldavex.Setting("HubBaseUrl"); } }
        public override string BaseUrl { get; set; } = Eldavex.Setting("BaseUrl");
        public override string TorberioBaseUrl { get; set; } = Eldavex.Setting("TorberioBaseUrl");

        public override string AssemblyName { get { return "Prinotor App 2.0"; } }
        public override string CompanyName { get { return "Eldavex"; } }
        public override string Version { get { return "2.0.0.0"; } }
        public override string UserFolderName { get { return AssemblyName; } }
        public override string TorberioAppToken { get { return Eldavex.Setting("TorberioAppToken"); } }
        public override string TorberioUser { get { return Eldavex.Setting("TorberioUser"); } }
        public override string TorberioPassword { get { return Eldavex.Setting("TorberioPassword"); } }
        public override string HubEnvironment { get { return Eldavex.Setting("HubEnvironment"); } }

        public override AppEnvironment CurrentAppEnvironment {
            get { return (AppEnvironment)Enum.Parse(typeof(AppEnvironment), Eldavex.Setting("AppEnvironment")); }
        }

        public override bool IsProduction {
            get { return CurrentAppEnvironment == AppEnvironment.Production; }
        }

        public override Dictionary<string, Dictionary<string, object>> agbFiles { get; } = new Dictionary<string, Dictionary<string, object>> {
            { AGBManager.PrinotorAGB, AgbFile(AGBManager.PrinotorAGBIdentifier, "1.0", "agb_prinotor.html") },
            { AGBManager.TorberioAGB, AgbFile(AGBManager.TorberioAGBIdentifier, "1.0", "agb_torberio.html") },
        };

        private static Dictionary<string, object> AgbFile(string documentIdentifier, string version, string fileName) {
            return new Dictionary<string, object> {
                { AGBManager.AGBDocumentIdentifier, documentIdentifier },
                { AGBManager.AGBVersion, version },
                { AGBManager.AGBFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agb", fileName) },
            };
        }
    }

    public class EldavexKeys : Prinotor.Expertensystem.Keys {
        public override string CryptographyVector { get { return Eldavex.Setting("CryptographyVector"); } }
        public override string CryptographySalt { get { return Eldavex.Setting("CryptographySalt"); } }
        public override string TrackingServiceKey { get { return Eldavex.Setting("TrackingServiceKey"); } }
        public override string ExpertensystemSharedSecretKey { get { return Eldavex.Setting("ExpertensystemSharedSecretKey"); } }
    }

    public class EldavexColors : Colors {
        public override Color windowColorBackground { get { return ColorFromHexString("#FFFFFF"); } }
        public override Color textColorPrimary { get { return ColorFromHexString("#1E3C64"); } }
        public override Color textColorSecondary { get { return ColorFromHexString("#505050"); } }
        public override Color lightColor { get { return ColorFromHexString("#A0A0A0"); } }
        public override Color strongColor { get { return ColorFromHexString("#C8102E"); } }
        public override Color textColorError { get { return ColorFromHexString("#D00000"); } }
        public override Color inputTextFieldBackground { get { return ColorFromHexString("#F0F0F0"); } }
        public override Color colorPrimary { get { return ColorFromHexString("#1E3C64"); } }
    }

    public class EldavexFonts : Fonts {
        public override FontFamily DefaultFontFamily { get { return new FontFamily("Segoe UI"); } }
    }
}
