using System.Configuration;

namespace PxmlGen.Properties {
    internal sealed class Settings : ApplicationSettingsBase {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The registry key under HKEY_CURRENT_USER that holds the program's settings.</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue(@"Software\WelroTix")]
        public string reg_root => (string)this["reg_root"];
    }
}
