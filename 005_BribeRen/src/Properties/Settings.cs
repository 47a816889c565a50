using System.Configuration;

namespace BribeRen.Properties
{
    /// <summary>
    /// The user's settings: the main window's placement.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NeedsUpgrade
        {
            get { return (bool)this["NeedsUpgrade"]; }
            set { this["NeedsUpgrade"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool WindowDefault
        {
            get { return (bool)this["WindowDefault"]; }
            set { this["WindowDefault"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowX
        {
            get { return (double)this["WindowX"]; }
            set { this["WindowX"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowY
        {
            get { return (double)this["WindowY"]; }
            set { this["WindowY"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("768")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WindowMaximized
        {
            get { return (bool)this["WindowMaximized"]; }
            set { this["WindowMaximized"] = value; }
        }
    }
}
