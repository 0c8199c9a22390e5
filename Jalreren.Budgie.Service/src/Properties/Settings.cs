using System.Configuration;

namespace Jalreren.Budgie.Service.Properties
{
    /// <summary>
    /// Application settings of App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Where the service reads its own application record.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:39001")]
        public string ConfigProviderUrl => (string)this["ConfigProviderUrl"];

        /// <summary>
        /// The OpenVidu server's user.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("OPENVIDUAPP")]
        public string UserName => (string)this["UserName"];

        /// <summary>
        /// The OpenVidu server's secret.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<openvidu-secret>")]
        public string Password => (string)this["Password"];
    }
}
