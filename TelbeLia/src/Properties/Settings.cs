using System.Configuration;

namespace TelbeLia.Properties
{
    /// <summary>The user settings of the driver: the serial port of the first board and of the second one.</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _Default = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return _Default; } }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int DefaultComPort
        {
            get { return (int)this["DefaultComPort"]; }
            set { this["DefaultComPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int DefaultComPort2
        {
            get { return (int)this["DefaultComPort2"]; }
            set { this["DefaultComPort2"] = value; }
        }
    }
}
