/*
 * Defines unsigned integer constants that give names to numeric command identifiers, grouped by
 * blank lines into related sets.
 */
namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// Being const, each value is compiled into the code that uses it, so a changed number only
    /// takes effect once that code is rebuilt. Every value here is distinct. A repeated number
    /// would make two names indistinguishable to any comparison against them.
    /// </summary>
    internal static class PkgCmdIdList
    {
        public const uint CmdidWsView =					0x100;
        public const uint CmdidWsViewTool =				0x101;
        public const uint CommandIdmkCi =				0x107;
        public const uint CommandIdGoToDecl =				0x109;
        /// <summary>
        /// The values are hexadecimal, so going from 0x109 to 0x110 skips 0x10A through 0x10F, and
        /// no constant here uses those numbers.
        /// </summary>
        public const uint CommandIdSwapDeclImpl =				0x110;

        public const uint CmdidWsViewNewWs =			0x112;
        public const uint CmdidWsViewOpenWs =			0x113;
        public const uint CmdidWsViewRefresh =			0x114;
        public const uint CmdidWsViewExplore =			0x115;
        public const uint CmdidWsViewRtWnd =			0x116;
        public const uint CmdidWsViewBtWnd =			0x117;
        public const uint CmdidWsViewTasks =			0x118;
        public const uint CmdidWsComponentList =		0x119;

        /// <summary>
        /// The same gap occurs here: 0x119 is followed by 0x120, leaving 0x11A through 0x11F
        /// unused. The step from 0x129 to 0x130 skips in the same way.
        /// </summary>
        public const uint CommandIdCNextHelpViewer =		0x120;
        public const uint CommandIdCNextObjBrowser =		0x121;
        public const uint CommandIdEnvVariables =		0x122;
        public const uint CommandIdCtd =			0x123;
        public const uint CommandIdMkMkAllWs =			0x124;
        public const uint CommandIdMkMkPanelWs =		0x125;
        public const uint CommandIdMkMkAllMod =			0x126;
        public const uint CommandIdMkMkPanelMod =		0x127;
        public const uint CommandIdMkLnkAllMod =		0x128;
        public const uint CommandIdMkLnkAllWs =			0x129;
        public const uint CommandIdCheckSource =		0x130;
        public const uint CommandIdAddComment =			0x131;
        
        public const uint CommandIdMkRemoveDo =			0x132;
        public const uint CommandIdCheckArchi =			0x133;
        public const uint CommandIdxRefV1 =			0x134;
        public const uint CommandIdxRefV2 =			0x135;

        public const uint CommandIDctrlshiftf =			0x136;

        public const uint CommandIdIncludeClass =		0x137;
        public const uint CommandIdAddClass =			0x138;

        public const uint CommandIdQuickReview =		0x139;
        public const uint CommandIdFullReview =			0x140;

        public const uint CommandIdNextMethod =			0x141;
        public const uint CommandIdPrevMethod =			0x142;

        public const uint CommandIdWebArchiDMU =		0x143;
        public const uint CommandIdIdeation =			0x144;

        public const uint CommandIDSet3DExpPltf=		0x145;
        public const uint CommandIDStartPrevDev =		0x146;
        public const uint CommandIDStopPrevServ =		0x147;

        /// <summary>
        /// This name starts in lower case, unlike its neighbours. References must match that exact
        /// spelling.
        /// </summary>
        public const uint commandIdImportSettings =		0x148;

        /// <summary>
        /// 0x149 is the highest value defined, so a new identifier needs a number that no constant
        /// above already uses.
        /// </summary>
        public const uint CommandIDRun3DExp =			0x149;

    }
}
