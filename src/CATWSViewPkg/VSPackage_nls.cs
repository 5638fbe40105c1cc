using System.Resources;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// The strings of VSPackage_nls.resx.
    /// </summary>
    internal static class VSPackage_nls
    {
        private static readonly ResourceManager Manager = new ResourceManager("QuavaNex.VisualStudio.CATWSViewPkg.VSPackage_nls", typeof(VSPackage_nls).Assembly);

        internal static string DSWorkspaceExplorer => Manager.GetString("DSWorkspaceExplorer");
        internal static string CanNotCreateWindow => Manager.GetString("CanNotCreateWindow");
        internal static string userVoiceWarning => Manager.GetString("userVoiceWarning");
        internal static string __FENDELOR_User_Voice => Manager.GetString("__FENDELOR_User_Voice");
        internal static string Cannot_create_environment_file => Manager.GetString("Cannot_create_environment_file");
    }
}

namespace QuavaNex.VisualStudio.CATWSViewPkg.Properties
{
    /// <summary>
    /// The strings of Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("QuavaNex.VisualStudio.CATWSViewPkg.Properties.Resources", typeof(Resources).Assembly);

        internal static string DSWorkspaceView_QueryStatus_is_null => Manager.GetString("DSWorkspaceView_QueryStatus_is_null");
    }
}
