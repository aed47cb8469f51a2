/*
 * Holds typed user-scoped settings. Each property reads and writes the base class's indexer under
 * its own name.
 */
namespace Calranex.Unity.Connection.UserDataDump.My
{
    using System.Configuration;

    /// <summary>
    /// The user settings that Page1_MainForm and Page4_Execute read and write; Save() keeps them
    /// for the next run.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The Synchronized wrapper lets every thread share this one instance.
        /// </summary>
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>
        /// Each value starts at its DefaultSettingValue until a saved value exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int ExecutionPriority
        {
            get { return (int)this["ExecutionPriority"]; }
            set { this["ExecutionPriority"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int PosX
        {
            get { return (int)this["PosX"]; }
            set { this["PosX"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int PosY
        {
            get { return (int)this["PosY"]; }
            set { this["PosY"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SizeH
        {
            get { return (int)this["SizeH"]; }
            set { this["SizeH"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SizeW
        {
            get { return (int)this["SizeW"]; }
            set { this["SizeW"] = value; }
        }

        /// <summary>
        /// Defaults to empty. Page1 treats an empty value as "use the application's base
        /// directory".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string CSVFolder
        {
            get { return (string)this["CSVFolder"]; }
            set { this["CSVFolder"] = value; }
        }

        /// <summary>
        /// Uses the same codes as Page1_MainForm.FileFormat, so the default 0 means ASCII.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int FileFormat
        {
            get { return (int)this["FileFormat"]; }
            set { this["FileFormat"] = value; }
        }
    }
}
