using System.Configuration;

namespace QuavaNex.VisualStudio.CATSCMBase.Properties
{
    /// <summary>
    /// The user's settings of the extension, kept per user by the settings provider.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The tck init file chosen by the user; empty for the release's own.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string tckinit { get => (string)this["tckinit"]; set => this["tckinit"] = value; }

        /// <summary>The program started to debug a module.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Exe { get => (string)this["Exe"]; set => this["Exe"] = value; }

        /// <summary>A CatSCM_Mkrtv_Mode value.</summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public uint mkmkflag { get => (uint)this["mkmkflag"]; set => this["mkmkflag"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string comparisonTool { get => (string)this["comparisonTool"]; set => this["comparisonTool"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string comparisonToolOptions { get => (string)this["comparisonToolOptions"]; set => this["comparisonToolOptions"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string companyName { get => (string)this["companyName"]; set => this["companyName"] = value; }

        /// <summary>A CatSCM_Mweb_Mode value.</summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public uint mkwebflag { get => (uint)this["mkwebflag"]; set => this["mkwebflag"] = value; }

        /// <summary>The loopback port of the web preview server.</summary>
        [UserScopedSetting, DefaultSettingValue("8765")]
        public int previewPort { get => (int)this["previewPort"]; set => this["previewPort"] = value; }

        /// <summary>The address of the platform that Run3DExpPltfrm opens.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string platformUrl { get => (string)this["platformUrl"]; set => this["platformUrl"] = value; }
    }
}
