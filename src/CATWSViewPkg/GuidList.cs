using System;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// The package's GUID and its command set's, as the command table names them.
    /// </summary>
    internal static class GuidList
    {
        public const string GuidCatwsViewPkgPkgString = "d2a4c8e1-5f3b-4a6c-9e7d-1b2c3d4e5f60";
        public const string GuidCatwsViewPkgCmdSetString = "4b33fdc4-8408-421c-b507-a8e70515cd45";

        public static readonly Guid GuidCatwsViewPkgCmdSet = new Guid(GuidCatwsViewPkgCmdSetString);
    }
}
