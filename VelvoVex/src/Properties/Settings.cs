/*
 * Keeps the driver's user-scoped default COM port in the .NET application settings, reached
 * through one synchronized shared instance.
 */
namespace VelvoVex.Properties
{
    /// <summary>Application settings of the driver: the default COM port, kept between runs.</summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("1")]
        public int DefaultComPort
        {
            // When no user value is stored, this reads 1 from DefaultSettingValue.
            get { return ((int)(this["DefaultComPort"])); }
            set { this["DefaultComPort"] = value; }
        }
    }
}
