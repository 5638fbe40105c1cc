/*
 * Hosts the package's Visual Studio integration: it registers services and menu commands, routes
 * command execution and status queries, and runs a one-time environment setup. Initialize builds a
 * local workspace service stack and registers it with the shell. It then maps each command id to a
 * handler; most handlers forward to static engines or raise request events on CatEventManager.
 * Build handlers act on the current workspace path, or on folders taken from the active document
 * or the Solution Explorer selection. QueryStatus sets visibility and enabled state from the
 * explorer controller's tree, the active document and the license. After setup, a shell property
 * subscription updates the environment file and key bindings once the shell leaves its zombie
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.CATWSViewBase;
using QuavaNex.VisualStudio.IDE.Business.Local.Services;
using QuavaNex.VisualStudio.IDE.Infrastructure.Local.Services;
using QuavaNex.VisualStudio.IDE.Package.Shell.Services;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Settings;
using IDEPackage = QuavaNex.VisualStudio.IDE.Package.IDEPackage;
using IWorkspaceShell = QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceShell;
using IWorkspaceUIService = QuavaNex.VisualStudio.IDE.Application.Local.Services.IWorkspaceUIService;
using System.Windows.Forms;
using Microsoft.Win32;
using QuavaNex.VisualStudio.CATWSViewPkg.Windows;
using QuavaNex.VisualStudio.Common.Application.Services;
using IServiceContainer = System.ComponentModel.Design.IServiceContainer;
using ServiceContainer = System.ComponentModel.Design.ServiceContainer;
using Process = System.Diagnostics.Process;
using QuavaNex.VisualStudio.CATWSViewPkg.Properties;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </summary>
    [ProvideToolWindow(typeof(HelpViewerToolWindow))]
    [ProvideAutoLoad(UIContextGuids80.NoSolution)]
    [ProvideToolWindow(typeof(CatQueueCmdsPane))]
    [ProvideService(typeof(SCATToolServices))]
    [ProvideService(typeof(IWorkspaceShell))]
    [ProvideService(typeof(IWorkspaceService))]
    [ProvideService(typeof(IWorkspaceUIService))]
    [Guid(GuidList.GuidCatwsViewPkgPkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    [ProvideToolWindow(typeof(DSWorkspaceToolWindow))]
    [ProvideToolWindow(typeof(CatComponentPane))]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [DefaultRegistryRoot(@"Software\Microsoft\VisualStudio\10.0")]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideLoadKey("Standard", "1.0", "DSWorkspaceView", "QuavaNex", 1)]
    [ProvideOptionPage(typeof(WsViewOptions), "QuavaNex", "RichAppsDevStudio", 102, 105, true)]
    [ProvideAutoLoad(UIContextGuids80.EmptySolution)]
    // ReSharper disable once PossibleInterfaceMemberAmbiguity
    internal sealed class DSWorkspaceView : Package, IVsInstalledProduct, IVsShellPropertyEvents, IOleCommandTarget
    {
        /// <summary>
        /// Base name written into EnvName.txt by PostVsixInstall when that file does not yet exist.
        /// The environment file paths in PostVsixInstall and UpdateEnvFile are built from a
        /// separate literal with the same base name plus ".txt".
        /// </summary>
        const string EnvFileName = "FENDELORRichApps";
        /// <summary>
        /// Subscription cookie returned by AdviseShellPropertyChanges in PostVsixInstall.
        /// OnShellPropertyChange unadvises with it and then resets it to 0, so the subscription is
        /// handled once per package load.
        /// </summary>
        private uint _cookie;

        /// <summary>
        /// Static cache, so every package instance in the process shares one adaptor set.
        /// </summary>
        private static IEnumerable<CATWSViewToolBarAdaptor> _adaptors;
        /// <summary>
        /// Loaded lazily on first read. LoadAdaptors returns an empty array rather than null when
        /// DTE is unavailable, and that empty array is cached too, so the registry is not scanned
        /// again later in the process.
        /// </summary>
        public static IEnumerable<CATWSViewToolBarAdaptor> Adaptors
        {
            get
            {
                if (_adaptors == null)
                    _adaptors = LoadAdaptors();
                return _adaptors;
            }
        }

        private IVsMonitorSelection vsMonitorSel;
        /// <summary>
        /// Fetched lazily from the global service provider. If the lookup or the cast gives null,
        /// the field stays null and the lookup is repeated on the next read.
        /// </summary>
        internal IVsMonitorSelection VSMonitorSelection
        {
            get
            {
                if (null == vsMonitorSel)
                    vsMonitorSel = GetGlobalService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
                return vsMonitorSel;
            }
        }

        /// <summary>
        /// Set in Initialize to the local WorkspaceService, after that service has been registered
        /// with the package container.
        /// </summary>
        private IWorkspaceService _workspaceService;
        private IWorkspaceService WorkspaceService
        {
            get { return _workspaceService; }
            set { _workspaceService = value; }
        }

        /// <summary>
        /// Set in Initialize to the LocalWorkspaceUIService, the same instance that is registered
        /// under the IWorkspaceUIService alias.
        /// </summary>
        private IWorkspaceUIService _wsUIService;
        private IWorkspaceUIService WsUIService
        {
            get { return _wsUIService; }
            set { _wsUIService = value; }
        }
        private SettingsManager _settingsManager;


        /// <summary>
        /// Created on first read as a ShellSettingsManager over this package. ProductDetails reads
        /// the release name through it.
        /// </summary>
        public SettingsManager SettingsManager
        {
            get
            {
                if (_settingsManager == null)
                {
                    _settingsManager = new ShellSettingsManager(this);
                }
                return _settingsManager;
            }
        }

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public DSWorkspaceView()
        {
            // Subscribes a static handler to WinForms thread exceptions at construction, before
            // the package is sited, so unhandled exceptions on WinForms UI threads are reported
            // through CatLogManager.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        private static CATWSViewToolBarAdaptor[] LoadAdaptors()
        {
            var dte = GetGlobalService(typeof(DTE)) as DTE;
            if (null == dte)
                return new CATWSViewToolBarAdaptor[0];
            var globalKey = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(dte.RegistryRoot + @"\QuavaNex\VisualPackage\" + globalKey);
            var adaptorList = new List<CATWSViewToolBarAdaptor>();
            if (rk == null)
                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\QuavaNex\VisualPackage\1.0");
            if (rk != null)
            {
                foreach (var subKeyName in rk.GetSubKeyNames())
                {
                    // Subkeys that cannot be opened, or that have no string "Engine" value, are
                    // skipped without any trace.
                    var rksub = rk.OpenSubKey(subKeyName);

                    if (rksub == null)
                        continue;

                    var engine = rksub.GetValue("Engine") as string;
                    // The subkey is closed as soon as its value has been read, before the type is
                    // loaded.
                    rksub.Close();
                    if (engine == null)
                        continue;
                    try
                    {
                        // With throwOnError set to true, a name that cannot be resolved throws.
                        // The catch below traces it, so one bad entry does not stop the others
                        // from loading.
                        Type type = Type.GetType(engine, true);
                        var adaptor = Activator.CreateInstance(type) as CATWSViewToolBarAdaptor;
                        adaptorList.Insert(0, adaptor);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                }
                rk.Close();
            }
            // Sent after the scan, whether or not any adaptor loaded, so layout listeners are
            // asked to update once per load.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.PROD_SET_LAYOUT, ""));
            return adaptorList.ToArray();

        }

        /// <summary>
        /// Workspace explorer controller, resolved lazily by QueryStatus through FindController. It
        /// stays null until the workspace tool window exists, and many commands remain disabled
        /// while it is null.
        /// </summary>
        private WSExplorerPane _myController;

        private void FindController()
        {
            // The create argument is false, so a status query never creates the window. If the
            // window does not exist yet, the controller stays null and the next QueryStatus call
            // tries again.
            ToolWindowPane pane = FindToolWindow(typeof(DSWorkspaceToolWindow), 0, false);
            if (null == pane)
                return;
            _myController = pane.Window as WSExplorerPane;
        }

        /// <summary>
        /// Forwards the exception to CatLogManager.SendMail with no extra context.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            CatLogManager.SendMail(e.Exception, null);
        }

        private void Exec_NewWS(object sender, EventArgs e)
        {
            string message = string.Empty;
            // Passes a fresh list copy of the cached adaptors and an empty message string to the
            // generic new-workspace command.
            CatGenericCommands.NewWorkspace(Adaptors.ToList(), message);
        }


        /// <summary>
        /// This function is the callback used to execute the Environment command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exec_EnvironmentCmd(object sender, EventArgs e)
        {
            MkmkEngine.ManageEnvironment();
        }

        private void Exec_ImportSettingsCmd(object sender, EventArgs e)
        {
            MkmkEngine.ImportSettings();
        }

        /// <summary>
        /// This function is the callback used to execute the OpenWS command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exec_OpenWS(object sender, EventArgs e)
        {
            string message = string.Empty;

            DTE2 dte = (DTE2)ServiceProvider.GlobalProvider.GetService(typeof(DTE));
            // Shows the workspace explorer through its named command before the workspace is
            // opened. DoEvents then processes pending window messages, such as those from creating
            // that window, before OpenWorkspace runs.
            dte.ExecuteCommand("View.WorkspaceExplorer3DS", "");
            System.Windows.Forms.Application.DoEvents();
            CatGenericCommands.OpenWorkspace(Adaptors.ToList(), message);
        }

        /// <summary>
        /// This function is the callback used to execute the Refresh Workspace command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Exec_RefreshView(object sender, EventArgs e)
        {
            // Raises a refresh request through the shared event manager. The fourth argument is
            // empty here, while the explore and window-search requests below pass "0".
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WS_REFRESH, ""));
        }

        /// <summary>
        /// This function is the callback used to execute the Explore command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Exec_Explore(object sender, EventArgs e)
        {
            // Explore request carrying "0" as its last argument. Whatever is subscribed to
            // CatEventManager.CmdRequested handles it; this class's own OnCatEventRequest ignores
            // this id.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WND_EXPLORE, "0"));
        }

        /// <summary>
        /// This function is the callback used to execute the Find Runtime Windows command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Exec_RTWnd(object sender, EventArgs e)
        {
            // Same request shape as Exec_Explore, with the runtime window id. QueryStatus enables
            // it only when runtime is not disabled and CATICPath is set.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WND_RUNTIME, "0"));
        }

        /// <summary>
        /// This function is the callback used to execute the Find Buildtime Windows command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Exec_BTWnd(object sender, EventArgs e)
        {
            // Build-time counterpart of Exec_RTWnd. Its status only depends on the explorer tree
            // having nodes.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WND_BUILDTIME, "0"));
        }

        private static void Exec_ShowTasks(object sender, EventArgs e)
        {
            // Task display request, again with an empty last argument.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.SHOW_TASKS, ""));
        }

        private static void Exec_ShowComponents(Object s, EventArgs e)
        {
            // Activates the component window held by the CatwsViewTools singleton, without going
            // through the event manager.
            CatwsViewTools.Instance().CompoWindow.Activate();
        }
        /// <summary>
        /// Builds the whole workspace. It clears the Error List first so that only this run's
        /// messages appear. The options start as " -a " and are followed by the dialog's full
        /// option text. The dialog is built from the saved MkmkOptions and is only used to compose
        /// that text; the using block disposes it afterwards.
        /// </summary>
        private void Exec_icmdMkMkAllWs(object sender, EventArgs e)
        {
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();


            MkmkOptions setting = MkmkOptions.Get();
            string options = " -a ";

            using (MkMkOptionDlg dlg = new MkMkOptionDlg(setting))
            {
                options += dlg.GetFullOptions();
            }

            // Whether mkmkflag is the environment mode is passed as the engine's third argument. The
            // same setting decides whether MkRtv follows a link.
            MkmkEngine.Mkmk(CatToolServices.Instance.CurrentWorkspacePath, options, CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment);

            // The flag is cleared before AddIntellisense runs, so an exception inside it does not
            // leave the flag set for the next build. Every build and link handler below repeats
            // this step.
            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        /// <summary>
        /// Builds module folders. GetActiveDocOrAdlFiles(0) returns the active document's folder,
        /// or the folders of the Solution Explorer selection. If it returns nothing, no build runs,
        /// but the Intellisense check below still does. The selection is read before the Error List
        /// is cleared.
        /// </summary>
        private void Exec_icmdMkMkAllMod(object sender, EventArgs e)
        {
            var selectedAdlFiles = GetActiveDocOrAdlFiles(0);
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();

            foreach (var singleAdlFile in selectedAdlFiles)
                MkmkEngine.Mkmk(singleAdlFile, " -a", CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment);

            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        private void Exec_icmdMkMkPanelWs(object sender, EventArgs e)
        {
            // The panel variant gets its options from the adaptor. When GetCompilationOptions
            // returns false, the handler exits before anything is cleared or built.
            if (!CATWSViewToolBarAdaptor.GetCompilationOptions(out string compOptions))
                return;

            // " -a" is appended after the panel options; for example, "-x" becomes "-x -a". The
            // module variant below does not add it.
            compOptions += " -a";

            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();

            MkmkEngine.Mkmk(CatToolServices.Instance.CurrentWorkspacePath, compOptions, CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment);

            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        private void Exec_icmdMkMkPanelMod(object sender, EventArgs e)
        {

            if (!CATWSViewToolBarAdaptor.GetCompilationOptions(out string compOptions))
                return;

            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();

            var selectedAdlFiles = GetActiveDocOrAdlFiles(0);
            // Each selected folder gets the panel options exactly as returned, with the
            // environment-mode flag taken from the same setting as the other build commands.
            foreach (var singleAdlFile in selectedAdlFiles)
                MkmkEngine.Mkmk(singleAdlFile, compOptions, CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment);

            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        /// <summary>
        /// Links each selected folder with no options and false as the flag, then runs MkRtv once
        /// afterwards when mkmkflag is the environment mode.
        /// </summary>
        private void Exec_icmdMkLnkAllMod(object sender, EventArgs e)
        {
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();

            var selectedAdlFiles = GetActiveDocOrAdlFiles(0);

            // Each folder is linked with empty options and a false flag, whatever the setting
            // says. The environment-mode MkRtv call follows once, after the loop.
            foreach (var singleAdlFile in selectedAdlFiles)
                MkmkEngine.Mklnk(singleAdlFile, "", false);

            if (CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment)
                MkmkEngine.MkRtv("");

            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        private void Exec_icmdMkLinkAllWS(object sender, EventArgs e)
        {
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();
            // Whole-workspace link with " -a". The third argument is the same environment-mode
            // comparison used by the build handlers.
            MkmkEngine.Mklnk(CatToolServices.Instance.CurrentWorkspacePath, " -a", CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment);
            if (CatwsViewTools.IntellisenseToBeUpdated)
            {
                CatwsViewTools.IntellisenseToBeUpdated = false;
                CatwsViewTools.AddIntellisense(CatToolServices.Instance.CurrentWorkspacePath, true);
            }
        }

        private void Exec_icmdMkClean(object sender, EventArgs e)
        {
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();
            // Clean and, below, the CI command target the whole workspace with " -a". Neither of
            // them refreshes Intellisense afterwards.
            MkmkEngine.CleanBuild(CatToolServices.Instance.CurrentWorkspacePath, " -a");
        }

        private void Exec_icmdMkCI(object sender, EventArgs e)
        {
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();
            MkmkEngine.MkCi(CatToolServices.Instance.CurrentWorkspacePath, " -a");
        }

        /// <summary>
        /// GetActiveDocOrAdlFiles(1) yields the active document's full file path, not its folder,
        /// for the per-file check below.
        /// </summary>
        private void Exec_icmdCheckSource(object sender, EventArgs e)
        {
            // The selection is read before the Error List is cleared. With the active document,
            // this is one full file path; otherwise it is the folders from the Solution Explorer
            // selection.
            var selectedAdlFiles = GetActiveDocOrAdlFiles(1);
            CatwsViewTools.Instance().ErrorListPvd.Tasks.Clear();

            // The build value is compared as a string, not a number: it needs the same leading
            // digit and must sort ordinally after the threshold. For example, "63" passes the
            // first test because '3' sorts after '2' at the second character. A value starting
            // with any other digit fails both tests and takes the per-file branch.
            var mkmkver = CatToolServices.Instance.GetEnvValue("mkmkbuild");

            if (((mkmkver.StartsWith("6") && (string.Compare(mkmkver, "621512344", StringComparison.Ordinal) > 0)) ||
                (mkmkver.StartsWith("5") && (string.Compare(mkmkver, "502400000", StringComparison.Ordinal) > 0))))
            {
                // A newer build checks the whole workspace in one call, ignoring the selection
                // gathered above.
                MkmkEngine.MkCheckSourceAll(CatToolServices.Instance.CurrentWorkspacePath, " -a ");
            }
            else
            {
                // Otherwise each path is checked on its own, with "-s " placed before it as the
                // option text; for example, "-s C:\ws\Fw\Mod\src\a.cpp".
                foreach (var singleAdlFile in selectedAdlFiles)
                    MkmkEngine.MkCheckSource(CatToolServices.Instance.CurrentWorkspacePath, "-s " + singleAdlFile);
            }
        }

        private static void Exec_GoToDecl(object sender, EventArgs e)
        {
            // The navigation commands here and below delegate to static CatNavig helpers.
            // QueryStatus shows most of them only when an editor document is active.
            CatNavig.GetHeaderPathFromCurSelection();
        }

        private static void Exec_IncludeClass(object sender, EventArgs e)
        {
            CatNavig.AddIncludeClassFromCurSelection();
        }

        private static void Exec_CheckArchiCmd(object sender, EventArgs e)
        {
            CatNavig.CheckArchitecture();
        }

        private static void Exec_WebArchiDMUCmd(object sender, EventArgs e)
        {
            // Called with a null first argument and 0 as the second.
            CatNavig.WebArchitectureDmu(null, 0);
        }

        private static void Exec_CrossRefV2Cmd(object sender, EventArgs e)
        {
            CatNavig.CrossRefV2();
        }

        private static void Exec_AddClass(object sender, EventArgs e)
        {
            CatNavig.AddClass();
        }

        private static void Exec_QuickReview(object sender, EventArgs e)
        {
            CatNavig.QuickReview();
        }

        private static void Exec_FullReview(object sender, EventArgs e)
        {
            CatNavig.FullReview();
        }

        private static void Exec_AddComments(object sender, EventArgs e)
        {
            CatNavig.ControlShiftD();
        }

        private static void Exec_GoToNext(object sender, EventArgs e)
        {
            // Next and previous method navigation pass the same "^{" pattern string. QueryStatus
            // hides both when the "tvq" environment value is set.
            CatNavig.NextMethod("^{");
        }

        private static void Exec_GoToPrev(object sender, EventArgs e)
        {
            CatNavig.PrevMethod("^{");
        }

        private static void Exec_Set3DExpPltf(object sender, EventArgs e)
        {
            // The four web platform handlers are registered in Initialize only for internal
            // licenses.
            MWebEngine.Set3DExpPlatform();
        }

        private static void Exec_StartPrevDev(object sender, EventArgs e)
        {
            MWebEngine.StartPreviewServer(true);
        }

        private static void Exec_StopPrevServ(object sender, EventArgs e)
        {
            // stopServer takes event-handler arguments and is called directly here with nulls for
            // both.
            MWebEngine.stopServer(null, null);
        }

        private static void Exec_Run3DExpPltfrm(object sender, EventArgs e)
        {
            MWebEngine.Run3DExpPltfrm();
        }

        private static void Exec_SwapDeclImpl(object sender, EventArgs e)
        {
            CatNavig.SwapImplDecl();
        }

        private static void Exec_ctrlshiftf(object sender, EventArgs e)
        {
            CatNavig.ControlShiftF();
        }

        private void Exec_CtxtHelpViewer(object sender, EventArgs e)
        {
            //// Single Windows instance
            var analyticsService = GetService(typeof(IAnalyticsService)) as IAnalyticsService;
            // The create argument is true, so the single help viewer instance (id 0) is created on
            // demand. Either failure path sends the failed analytics event before throwing to the
            // command caller.
            var toolWindow = FindToolWindow(typeof(HelpViewerToolWindow), 0, true) as HelpViewerToolWindow;
            if (toolWindow == null || toolWindow.Frame == null)
            {
                analyticsService?.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.showHelpViewerFailedEvent");
                throw new NotSupportedException(VSPackage_nls.CanNotCreateWindow);
            }
            var windowFrame = (IVsWindowFrame)toolWindow.Frame;
            var result = windowFrame.Show();
            if (ErrorHandler.Failed(result))
            {
                analyticsService?.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.showHelpViewerFailedEvent");
                ErrorHandler.ThrowOnFailure(result);
            }

            // The search text is taken from the word at the editor's current position, and the
            // search runs right after the window is shown. The completed event is sent only if
            // both steps return.
            toolWindow.ViewModel.SearchText = CatNavig.CurrentEditorWord;
            toolWindow.ViewModel.Search();

            analyticsService?.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.showHelpViewerCompletedEvent");
        }

        /// <summary>
        /// This function is the callback used to execute the Object Browser command when the menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exec_CNextObjBrowser(object sender, EventArgs e)
        {
            var analyticsService = GetService(typeof(IAnalyticsService)) as IAnalyticsService;
            // IWorkspaceShell is the WorkspaceShell instance registered in Initialize. A missing
            // shell shows a message box, while a null CurrentServiceProvider returns silently.
            var workspaceShell = GetService(typeof(IWorkspaceShell)) as IWorkspaceShell;
            if (workspaceShell == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Cannot get {0} service.",
                    typeof(IWorkspaceShell)));
                return;
            }
            if (workspaceShell.CurrentServiceProvider == null) return;
            // Looks up the Shell-namespace IWorkspaceUIService, which is a different interface
            // from the IWorkspaceUIService alias this package proffers. Initialize registers that
            // Shell-namespace interface in the container it adds to the workspace shell.
            var workspaceUIService = (QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService)workspaceShell.CurrentServiceProvider.GetService(typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService));
            if (workspaceUIService == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Cannot get {0} service.",
                    typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService)));
                return;
            }
            workspaceUIService.ShowObjectBrowser();
            analyticsService?.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.showObjectBrowserCompletedEvent");
        }

        private void Exec_Ideation(object sender, EventArgs e)
        {
            // The command only acts when the user answers Yes. It then opens the built-in web
            // browser window at a fixed address through the View.WebBrowser command.
            if (System.Windows.Forms.MessageBox.Show(VSPackage_nls.userVoiceWarning,
                VSPackage_nls.__FENDELOR_User_Voice, MessageBoxButtons.YesNo,
                MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
            {
                var dte = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                if (dte != null && dte.ItemOperations != null)
                    dte.ExecuteCommand("View.WebBrowser", "https://community.example/#community:60/ideations");
            }
        }

        /// <summary>
        /// return selected nodes from solution explorer
        /// </summary>
        /// <returns></returns>
        private IEnumerable<VSITEMSELECTION> GetSelectedNodes()
        {
            // Retrieve shell interface in order to get current selection
            IVsMonitorSelection monitorSelection =
                GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;

            // In debug builds, the assert reports a missing monitor service; in release builds,
            // the exception below stops the call.
            Debug.Assert(monitorSelection != null,
                "Could not get the IVsMonitorSelection object from the services exposed by this project");

            if (monitorSelection == null)
                throw new InvalidOperationException();

            var selectedNodes = new List<VSITEMSELECTION>();
            // GetCurrentSelection hands back raw COM pointers that carry a reference. Starting
            // them at Zero lets the finally block release only what was actually returned.
            var hierarchyPtr = IntPtr.Zero;
            var selectionContainerPtr = IntPtr.Zero;
            try
            {
                uint itemid;
                uint numberOfSelectedItems;
                IVsMultiItemSelect multiItemSelect;
                ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPtr,
                    out itemid, out multiItemSelect, out selectionContainerPtr));
                // An item id other than the Selection marker means zero or one item. Nil means
                // nothing is selected. A zero hierarchy pointer means a non-hierarchy object,
                // which is recorded with a null pHier.
                if (itemid != (uint)VSConstants.VSITEMID.Selection)
                {
                    // Single item selection

                    if (itemid == (uint)VSConstants.VSITEMID.Nil)
                    {
                        // No selection
                    }
                    else if (hierarchyPtr == IntPtr.Zero)
                    {
                        // Single non-hierarchy object selection
                        VSITEMSELECTION vsItemSelection;
                        vsItemSelection.pHier = null;
                        vsItemSelection.itemid = itemid;
                        selectedNodes.Add(vsItemSelection);
                    }
                    else
                    {
                        // Single hierarchy-item selection
                        var hierItemSelect =
                            (IVsHierarchy)Marshal.GetObjectForIUnknown(hierarchyPtr);
                        VSITEMSELECTION vsItemSelection;
                        vsItemSelection.pHier = hierItemSelect;
                        vsItemSelection.itemid = itemid;
                        selectedNodes.Add(vsItemSelection);
                    }
                }
                else if (multiItemSelect != null)
                {
                    // This is a multiple item selection.

                    //Get number of items selected and also determine if the items are located in more than one hierarchy
                    ErrorHandler.ThrowOnFailure(multiItemSelect.GetSelectionInfo(out numberOfSelectedItems,
                        out _));
                    Debug.Assert(numberOfSelectedItems > 0, "Bad number of selected itemd");

                    if (numberOfSelectedItems > 0)
                    {
                        // The array is sized from the reported count and filled starting at index
                        // 0.
                        var vsItemSelections =
                            new VSITEMSELECTION[numberOfSelectedItems];
                        ErrorHandler.ThrowOnFailure(
                            multiItemSelect.GetSelectedItems(0, numberOfSelectedItems, vsItemSelections));
                        selectedNodes.AddRange(vsItemSelections);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is mailed, and whatever was collected before it is still returned.
                CatLogManager.SendMail(e, null);
            }
            finally
            {
                if (hierarchyPtr != IntPtr.Zero)
                    Marshal.Release(hierarchyPtr);
                if (selectionContainerPtr != IntPtr.Zero)
                    Marshal.Release(selectionContainerPtr);
            }
            return selectedNodes;
        }

        /// <summary>
        /// Turns selected nodes into folder paths. A hierarchy item's canonical name is reduced to
        /// a folder. A node without a hierarchy, such as the solution itself, yields the solution
        /// directory cut before its last "ToolsData" segment; for example, "C:\ws\ToolsData\V\"
        /// becomes "C:\ws\".
        /// </summary>
        private IEnumerable<string> GetAdlFiles()
        {
            var selecteditems = GetSelectedNodes();
            IList<string> adlFiles = new List<string>();
            try
            {
                foreach (VSITEMSELECTION vsItemSel in selecteditems)
                {
                    IVsHierarchy selectedHierarchy = vsItemSel.pHier;
                    if (selectedHierarchy != null)
                    {
                        // A non-zero HRESULT from GetCanonicalName skips that item quietly.
                        if (0 != selectedHierarchy.GetCanonicalName(vsItemSel.itemid, out var canonicalName)) continue;
                        if (!string.IsNullOrEmpty(canonicalName))
                        {
                            string relativeFolder;
                            // For a project file, every "ToolsData\<VisualVersion>\" occurrence is
                            // removed, and then every occurrence of the extension. For example,
                            // "<dir>\ToolsData\<VisualVersion>\Mod<ext>" becomes "<dir>\Mod". Any
                            // other item contributes its containing directory.
                            if (canonicalName.EndsWith(CatwsViewTools.ProjectExtension, StringComparison.Ordinal))
                            {
                                relativeFolder = canonicalName.Replace(string.Format("ToolsData\\{0}\\", CatToolServices.VisualVersion), "");
                                relativeFolder = relativeFolder.Replace(CatwsViewTools.ProjectExtension, "");
                            }
                            else
                                relativeFolder = Path.GetDirectoryName(canonicalName);
                            adlFiles.Add(relativeFolder);
                        }
                    }
                    else
                    {
                        var mySln = (IVsSolution)GetService(typeof(SVsSolution));
                        // A failing GetSolutionInfo skips the item. The project and options file
                        // outputs are discarded.
                        if (mySln.GetSolutionInfo(out var slnDir, out _, out _) != 0) continue;
                        if (slnDir != null)
                        {
                            // The match ignores case, so "toolsdata" in the path is found as well.
                            var index = slnDir.LastIndexOf(@"ToolsData", StringComparison.OrdinalIgnoreCase);
                            adlFiles.Add(slnDir.Substring(0, index));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are mailed, and the folders gathered so far are returned.
                CatLogManager.SendMail(ex, null);
            }

            return adlFiles;
        }

        /// <summary>
        /// The active document takes priority. It gives a one-element list, holding the folder when
        /// type is 0 or the full path otherwise. GetAdlFiles is used only when GetActiveDoc returns
        /// an empty string. Exceptions leave an empty list.
        /// </summary>
        private IEnumerable<string> GetActiveDocOrAdlFiles(int type)
        {
            IList<string> adlFiles = new List<string>();
            try
            {
                var adlFile = GetActiveDoc(type);
                if (!string.IsNullOrEmpty(adlFile))
                {
                    adlFiles.Add(adlFile);
                    return adlFiles;
                }
                else
                {
                    return GetAdlFiles();
                }
            }
            catch (Exception ex)
            {
                CatLogManager.SendMail(ex, null);
            }
            return adlFiles;
        }

        /// <summary>
        /// Returns an empty string when DTE is unavailable, when Solution Explorer is the active
        /// window, when no document is active, or when any call throws.
        /// </summary>
        private static string GetActiveDoc(int type)
        {
            DTE2 dte2;
            Document doc;

            try
            {
                dte2 = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                if (dte2 == null)
                    return "";

                // When the user is working in Solution Explorer, the active document is ignored so
                // that callers fall back to the tree selection.
                if (dte2.ToolWindows.SolutionExplorer.Parent == dte2.ActiveWindow)
                    return "";

                doc = dte2.ActiveDocument;
                if (doc == null)
                    return "";

                // For example, an active "C:\ws\Fw\Mod\src\a.cpp" gives "C:\ws\Fw\Mod\src" for
                // type 0 and the full path for any other type.
                return type == 0 ? Path.GetDirectoryName(doc.FullName) : doc.FullName;
            }
            catch (Exception ex)
            {
                CatLogManager.SendMail(ex, null);
            }
            return "";
        }

        private void OnCatEventRequest(object sender, CatEventArgs args)
        {
            // Subscribed in Initialize. Only the three ids below react, and each one just shows
            // the workspace tool window; every other request is left to other subscribers.
            switch (args.CmdId)
            {
                case CATCommands.CATIA_WND_STRUCT:
                case CATCommands.CATIA_WND_RESOURCES:
                case CATCommands.CATIA_DRILLING:
                    ShowToolWindow(null, null);
                    break;

            }
        }


        /// <summary>
        /// Path prefix before the first "intel_a"; for example, "C:\ext\intel_a\code\bin\p.dll"
        /// gives "C:\ext\". The assembly must lie under an intel_a folder, otherwise Substring
        /// throws.
        /// </summary>
        private static string ExtensionPath
        {
            get
            {
                var location = Assembly.GetExecutingAssembly().Location;
                return location.Substring(0, location.IndexOf("intel_a", StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// The destination is deleted first because File.Move throws when the target already
        /// exists.
        /// </summary>
        private static void FileMove_Overwrite(string orig, string dest)
        {
            if (File.Exists(dest))
                File.Delete(dest);
            File.Move(orig, dest);
        }

        /// <summary>
        /// Runs once per package load from Initialize. EnvDir.txt marks setup as done, so the file
        /// moves and setcatenv only run while it is missing. UpdateUserType runs after that attempt
        /// whether or not it succeeded. Then, unless the environment file is present but untouched,
        /// the method subscribes to shell property changes.
        /// </summary>
        private void PostVsixInstall()
        {
            var analyticsService = GetService(typeof(IAnalyticsService)) as IAnalyticsService;
            try
            {
                var envDirTxt = Path.Combine(ExtensionPath, @"intel_a\EnvDir.txt");
                var envDir = Path.Combine(ExtensionPath, "intel_a");
                var envFile = Path.Combine(envDir, "FENDELORRichApps.txt");

                if (!File.Exists(envDirTxt))
                {
                    /*Overwrite files*/
                    try
                    {
                        // EnvDir.txt marks the setup as done; a failed setup removes it again.
                        File.WriteAllText(envDirTxt, envDir);
                        var envNameTxt = Path.Combine(ExtensionPath, @"intel_a\EnvName.txt");
                        if (!File.Exists(envNameTxt))
                            File.WriteAllText(envNameTxt, EnvFileName);
                        // ProductLines.txt is renamed to ProductLines, replacing any existing
                        // file.
                        var from = Path.Combine(ExtensionPath, @"intel_a\reffiles\ProductLines.txt");
                        if (File.Exists(from))
                        {
                            var to = Path.Combine(ExtensionPath, @"intel_a\reffiles\ProductLines");
                            FileMove_Overwrite(from, to);
                        }
                        var folder = Path.Combine(ExtensionPath, @"intel_a\reffiles\registry");
                        if (Directory.Exists(folder))
                        {
                            foreach (var file in Directory.GetFiles(folder, "*.txt"))
                            {
                                // Only the last extension is dropped; for example, "a.reg.txt"
                                // becomes "a.reg", overwriting an existing "a.reg".
                                var copy = file.Substring(0, file.LastIndexOf('.'));
                                FileMove_Overwrite(file, copy);
                            }
                        }
                        /*Set new cache and local*/
                        var setCATEnv = Path.Combine(ExtensionPath, @"intel_a\code\bin\setcatenv.exe");
                        // The environment directory follows -d and is quoted, so paths with spaces
                        // still work. The environment name after -e is a literal, not EnvFileName.
                        var parameters = " -d \"" + envDir + "\" -e FENDELORRichApps -cs ENOVIA_Studio -icon no -menu no";
                        var processInfo = new ProcessStartInfo(setCATEnv, parameters)
                        {
                            WorkingDirectory = Path.Combine(ExtensionPath, @"intel_a\code\bin"),
                            UseShellExecute = false,
                            RedirectStandardInput = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        };

                        var p = Process.Start(processInfo);
                        // Blocks until setcatenv exits. Its output is read, so it never fills the pipe.
                        if (p != null) { p.StandardOutput.ReadToEnd(); p.WaitForExit(); }

                        // setcatenv is expected to create the environment file in envDir. If the
                        // file is missing, a message box is shown and the exception takes the
                        // cleanup path below.
                        if (!File.Exists(envFile))
                        {
                            var message = VSPackage_nls.Cannot_create_environment_file;
                            System.Windows.Forms.MessageBox.Show(message);
                            throw new FileNotFoundException(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Removing the marker makes the next package load retry the whole setup.
                        if (File.Exists(envDirTxt))
                            File.Delete(envDirTxt);
                        CatLogManager.SendMail(ex, null);
                    }
                    UpdateUserType();
                }
                // Returns early only when the environment file is not newer than the tools init.
                // Within that, it also needs the file to be missing or the init to be valid. For
                // example, a present file with an invalid init continues, and a file newer than
                // the init continues in every case.
                if ((!File.Exists(envFile) || CatToolServices.IsTckInitValid) && !CatToolServices.IsEnvFileNewerThanTckInit())
                    return;

                if (analyticsService != null)
                    analyticsService.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.installCompletedEvent");

                var sh = GetService(typeof(SVsShell)) as IVsShell;

                if (sh != null)
                {
                    // The shell only reports changes to this subscription, so a package loaded
                    // after startup would never see the zombie state turn false.
                    ErrorHandler.ThrowOnFailure(sh.AdviseShellPropertyChanges(this, out _cookie));
                    // Loaded after startup, the zombie state has already ended and no change comes.
                    if (ErrorHandler.Succeeded(sh.GetProperty((int)__VSSPROPID.VSSPROPID_Zombie, out var zombie)) && zombie is false)
                        OnShellPropertyChange((int)__VSSPROPID.VSSPROPID_Zombie, false);
                }

            }
            catch (Exception)
            {
                // Any failure in the outer part only sends the install-failed event; nothing is
                // shown to the user.
                if (analyticsService != null)
                    analyticsService.SendEventAsync("usage.rdTools.ideExtension.VisualStudio.installFailedEvent");
            }
        }

        /// <summary>
        /// Assigns keyboard bindings for the package's commands by name and id. Any failure,
        /// including a missing DTE, is swallowed.
        /// </summary>
        private void UpdateMacros()
        {
            try
            {
                var dte2 = (DTE2)GetService(typeof(DTE));
                var cmds = dte2.Commands;
                AttribShortcut(cmds, "Edit.GotoHeader3DS", (int)PkgCmdIdList.CommandIdGoToDecl, "Text Editor::ctrl+t");
                AttribShortcut(cmds, "Edit.SwapSrcHeader3DS", (int)PkgCmdIdList.CommandIdSwapDeclImpl, "Text Editor::ctrl+q");
                AttribShortcut(cmds, "Edit.AddComments3DS", (int)PkgCmdIdList.CommandIdAddComment, "Text Editor::ctrl+shift+d");
                // An object array binds the same key in several scopes; here F7 is bound globally,
                // in the text editor, and in the code generation editor.
                AttribShortcut(cmds, "Build.FENDELORBuildModule", (int)PkgCmdIdList.CommandIdMkLnkAllMod, new object[] { "Global::f7", "Text Editor::f7", "QuavaNex Code Gen Editor::f7" });
                AttribShortcut(cmds, "Help.FENDELORHelpViewer", (int)PkgCmdIdList.CommandIdCNextHelpViewer, "Global::alt+f1");
                // The last three commands use id 1 together with their full names.
                AttribShortcut(cmds, "Window.ExploreFromObj3DS", 1, "Text Editor::ctrl+shift+x");
                AttribShortcut(cmds, "File.CheckPub_SCM_FENDELOR", 1, "Global::f8");
                AttribShortcut(cmds, "Edit.Add_Include", 1, "Text Editor::ctrl+shift+h");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each binding is set on its own, and its exceptions are swallowed, so a command missing
        /// from the collection does not stop the others. The shortcut is a "Scope::keys" string or
        /// an array of such strings.
        /// </summary>
        static void AttribShortcut(Commands cmdsColl, string cmdname, int cmdid, object shortcut)
        {
            try
            {
                var cmd = cmdsColl.Item(cmdname, cmdid);
                if (cmd != null)
                    cmd.Bindings = shortcut;
            }
            catch
            {
            }
        }

        #region IVsShellPropertyEvents Members
        //-----------------------------------------------------------
        // called when any shell property changes, 
        // we need to get the zombie state property
        // and when it switches to false, registry will have been 
        // reverted to its setting before an experimental instance was created
        public int OnShellPropertyChange(int propid, object var)
        {
            // The cast to bool throws if the value is not a bool; that exception is mailed below,
            // and S_OK is still returned.
            try
            {
                if ((int)__VSSPROPID.VSSPROPID_Zombie == propid)
                {
                    var zombie = (bool)var;
                    // Only the change to not-zombie matters; true and every other property id are
                    // ignored.
                    if (!zombie)
                    {
                        var dte = (DTE2)GetService(typeof(DTE));
                        if (dte != null)
                        {
                            // Update Setting xml file.
                            UpdateEnvFile();
                            // Update VS macros
                            UpdateMacros();

                            dte.ExecuteCommand("Tools.Options", "5C15634A-0901-4d9f-B1D3-6485C45D0A3E");
                        }

                        // Unsubscribes and clears the cookie whether or not DTE was available, so
                        // the work above runs at most once per subscription.
                        var sh = GetService(typeof(SVsShell)) as IVsShell;
                        if (sh != null)
                            ErrorHandler.ThrowOnFailure(sh.UnadviseShellPropertyChanges(_cookie));

                        _cookie = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                CatLogManager.SendMail(ex, null);
            }
            return VSConstants.S_OK;
        }
        #endregion
        /// <summary>
        /// Evaluated on every read, so DTE and the registry are queried again each time;
        /// UpdateUserType reads it up to three times. Returns null when the key for the running
        /// version is missing.
        /// </summary>
        private string VsInstallDir
        {
            get
            {
                var dte2 = (DTE2)GetService(typeof(DTE));
                var ver = dte2.Version;
                var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + ver);
                if (rk == null)
                    return null;
                return rk.GetValue("InstallDir").ToString();
            }
        }

        /// <summary>
        /// Makes the RADECATSettingPath entry in the environment file point at the RADE product
        /// directory under the extension. When the file is missing, settingText stays empty, and
        /// AppendAllText creates the file with the entry.
        /// </summary>
        private void UpdateEnvFile()
        {
            var envDir = Path.Combine(ExtensionPath, @"intel_a");
            var newProdText = Path.Combine(envDir, @"code\productIC\RADE");

            var envFile = Path.Combine(envDir, "FENDELORRichApps.txt");
            string settingText = "";

            if (File.Exists(envFile))
            {
                var lines = File.ReadAllLines(envFile);
                // If several lines carry the key, the last one wins. That matches the append
                // below, which adds a new line instead of editing the old one.
                foreach (var line in lines)
                {
                    var trimLine = line.Trim();
                    if (trimLine.StartsWith("RADECATSettingPath=", StringComparison.Ordinal))
                        settingText = trimLine.Substring("RADECATSettingPath=".Length).Trim();
                }
            }

            // Compares by exact string, so a path that differs only in case is still appended.
            if (settingText.Equals(newProdText))
                return;
            File.AppendAllText(envFile, "\r\nRADECATSettingPath=" + newProdText + "\r\n");
        }

        /// <summary>
        /// Merges default user types into usertype.dat, first backing it up as usertype.old. Lines
        /// are added only when the current file has no such line.
        /// </summary>
        private void UpdateUserType()
        {
            try
            {
                // A null install directory ends the merge silently. A missing InstallDir value
                // makes GetValue return null, and the resulting exception is traced in the catch
                // below.
                if (VsInstallDir == null)
                    return;
                var usertypedatfile = Path.Combine(VsInstallDir, "usertype.dat");
                var sourceusertypedatfile = Path.Combine(ExtensionPath, @"intel_a\resources\VisualStudio\DefaultUsertype.dat");
                if (!File.Exists(usertypedatfile))
                    File.Copy(sourceusertypedatfile, usertypedatfile);
                else
                {
                    // Replace affects every ".dat" in the whole path, not only the extension.
                    var usertypeold = usertypedatfile.Replace(".dat", ".old");
                    // The backup overwrites any earlier .old file, and it is taken before anything
                    // is appended.
                    File.Copy(usertypedatfile, usertypeold, true);
                    var filestring = File.ReadAllLines(usertypedatfile);
                    var lines = File.ReadAllLines(sourceusertypedatfile);
                    using (var sw = File.AppendText(usertypedatfile))
                    foreach (var line in lines)
                    {
                        // Matching uses exact, case-sensitive whole lines from the snapshot taken
                        // before appending. A line that appears twice in the defaults and not in
                        // the file is therefore written twice.
                        if (!filestring.Contains(line))
                            sw.WriteLine(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced only; the install flow continues.
                Trace.WriteLine("--------------------------------------");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                Trace.WriteLine("--------------------------------------");
            }
        }

        #region "Toolwindow and Options Page related methods"

        /// <summary>
        /// This function is called when the user clicks the menu item that shows the 
        /// tool window. See the Initialize method to see how the menu item is associated to 
        /// this function using the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        /// 
        private void ShowToolWindow(object sender, EventArgs ea)
        {
            try
            {
                // The create argument is true, so instance 0 is created if needed. Called both
                // from the menu and from OnCatEventRequest with null arguments.
                var toolWindow = FindToolWindow(typeof(DSWorkspaceToolWindow), 0, true) as DSWorkspaceToolWindow;

                if ((toolWindow == null) || (null == toolWindow.Frame))
                    throw new Exception("Can not create the Workspace window");
                IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
                if (windowFrame == null) return;
                ErrorHandler.ThrowOnFailure(windowFrame.Show());
            }
            catch (Exception ex)
            {
                CatLogManager.SendMail(ex, null);
            }
        }
        #endregion

        #region "Overridden Package Implementation"
        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        ///
        protected override void Initialize()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Initialize() of: {0}", ToString()));
            // base.Initialize must run first, so that the service container and GetService work
            // for the steps below.
            base.Initialize();

            IServiceContainer container = this;

            // force Ctrl F1 when several VS instances are opened
            IVsRegisterPriorityCommandTarget rct = (IVsRegisterPriorityCommandTarget)
                container.GetService(typeof(SVsRegisterPriorityCommandTarget));
            // As a priority command target, this package's Exec and QueryStatus see commands
            // before normal routing. That is how Exec can intercept the standard start page
            // command. The registration cookie is not kept.
            rct.RegisterPriorityCommandTarget(0, this, out uint cookieCommand);

            if (!(container.GetService(typeof(EnvDTE.DTE)) is EnvDTE.DTE dte))
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Cannot get service: {0}.", typeof(DTE)));
                // Without DTE or the shell, Initialize returns here. Services, commands, the event
                // subscription and the post-install setup are then all skipped.
                return;
            }

            if (!(container.GetService(typeof(SVsShell)) is IVsShell shell))
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Cannot get service: {0}.", typeof(IVsShell)));
                return;
            }

            var workspaceShell = new WorkspaceShell(dte, shell);
            // With promote set to true, the service is proffered beyond this package, matching the
            // ProvideService attributes on the class.
            container.AddService(typeof(IWorkspaceShell), workspaceShell, true);

            var fileService = new QuavaNex.VisualStudio.Common.Foundation.Services.FileService();
            var messageService = new QuavaNex.VisualStudio.Common.Package.Services.MessageService();
            var wdsService = new QuavaNex.VisualStudio.ADLProvider.Services.LocalClientLegacyService();

            // WorkspaceService and the UI service share these helper instances. The same objects
            // are registered twice, once under the package aliases and once in the container
            // below.
            var workspaceService = new QuavaNex.VisualStudio.IDE.Application.Local.Services.WorkspaceService(fileService, wdsService);

            var wsUIService = new QuavaNex.VisualStudio.CATWSViewPkg.Services.LocalWorkspaceUIService(messageService, workspaceService);

            // The explorer view starts unset.
            wsUIService.ExplorerView = null;

            container.AddService(typeof(IWorkspaceService), workspaceService, true);
            container.AddService(typeof(IWorkspaceUIService), wsUIService, true);

            IServiceContainer serviceContainer = new ServiceContainer();
            serviceContainer.AddService(typeof(QuavaNex.VisualStudio.IDE.Business.Shell.Services.IWorkspaceService), workspaceService);

            serviceContainer.AddService(typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService), wsUIService);

            // The inner container is keyed by the IDE package type's GUID string. Lookups through
            // the workspace shell for that package resolve to these same instances.
            workspaceShell.AddServiceProvider(typeof(IDEPackage).GUID.ToString(), serviceContainer);

            _workspaceService = workspaceService;

            _wsUIService = wsUIService;

            // Package extensions load after both containers have been registered.
            workspaceShell.LoadPackageExtensions();

            try
            {
                // Add our command handlers for menu (commands must exist in the .vsct file)
                if (this.GetService(typeof(IMenuCommandService)) is OleMenuCommandService mcs)
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsView);
                    MenuCommand menuItem = new MenuCommand(ShowToolWindow, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewTasks);
                    menuItem = new MenuCommand(Exec_ShowTasks, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsComponentList);
                    menuItem = new MenuCommand(Exec_ShowComponents, menuCommandID);
                    mcs.AddCommand(menuItem);


                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdGoToDecl);
                    menuItem = new MenuCommand(Exec_GoToDecl, menuCommandID);
                    mcs.AddCommand(menuItem);


                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdSwapDeclImpl);
                    menuItem = new MenuCommand(Exec_SwapDeclImpl, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdAddComment);
                    menuItem = new MenuCommand(Exec_AddComments, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet,
                                              (int)PkgCmdIdList.CommandIdNextMethod);
                    menuItem = new MenuCommand(Exec_GoToNext, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet,
                                              (int)PkgCmdIdList.CommandIdPrevMethod);
                    menuItem = new MenuCommand(Exec_GoToPrev, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdCNextHelpViewer);
                    menuItem = new MenuCommand(Exec_CtxtHelpViewer, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdCNextObjBrowser);
                    menuItem = new MenuCommand(Exec_CNextObjBrowser, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdIdeation);
                    menuItem = new MenuCommand(Exec_Ideation, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewNewWs);
                    menuItem = new MenuCommand(Exec_NewWS, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewOpenWs);
                    menuItem = new MenuCommand(Exec_OpenWS, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewRefresh);
                    menuItem = new MenuCommand(Exec_RefreshView, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewExplore);
                    menuItem = new MenuCommand(Exec_Explore, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewRtWnd);
                    menuItem = new MenuCommand(Exec_RTWnd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CmdidWsViewBtWnd);
                    menuItem = new MenuCommand(Exec_BTWnd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdEnvVariables);
                    menuItem = new MenuCommand(Exec_EnvironmentCmd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.commandIdImportSettings);
                    menuItem = new MenuCommand(Exec_ImportSettingsCmd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkMkAllWs);
                    menuItem = new MenuCommand(Exec_icmdMkMkAllWs, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkMkPanelWs);
                    menuItem = new MenuCommand(Exec_icmdMkMkPanelWs, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkLnkAllWs);
                    menuItem = new MenuCommand(Exec_icmdMkLinkAllWS, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkRemoveDo);
                    menuItem = new MenuCommand(Exec_icmdMkClean, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdmkCi);
                    menuItem = new MenuCommand(Exec_icmdMkCI, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkMkAllMod);
                    menuItem = new MenuCommand(Exec_icmdMkMkAllMod, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkMkPanelMod);
                    menuItem = new MenuCommand(Exec_icmdMkMkPanelMod, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdMkLnkAllMod);
                    menuItem = new MenuCommand(Exec_icmdMkLnkAllMod, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdCheckSource);
                    menuItem = new MenuCommand(Exec_icmdCheckSource, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdCheckArchi);
                    menuItem = new MenuCommand(Exec_CheckArchiCmd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdWebArchiDMU);
                    menuItem = new MenuCommand(Exec_WebArchiDMUCmd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdxRefV2);
                    menuItem = new MenuCommand(Exec_CrossRefV2Cmd, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIDctrlshiftf);
                    menuItem = new MenuCommand(Exec_ctrlshiftf, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdIncludeClass);
                    menuItem = new MenuCommand(Exec_IncludeClass, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdAddClass);
                    menuItem = new MenuCommand(Exec_AddClass, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdQuickReview);
                    menuItem = new MenuCommand(Exec_QuickReview, menuCommandID);
                    mcs.AddCommand(menuItem);

                    menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIdFullReview);
                    menuItem = new MenuCommand(Exec_FullReview, menuCommandID);
                    mcs.AddCommand(menuItem);

                    // The web platform commands are only added for internal licenses. QueryStatus
                    // also hides them otherwise.
                    if (CatLicenseManager.IsInternal())
                    {
                        menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIDSet3DExpPltf);
                        menuItem = new MenuCommand(Exec_Set3DExpPltf, menuCommandID);
                        mcs.AddCommand(menuItem);

                        menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIDStartPrevDev);
                        menuItem = new MenuCommand(Exec_StartPrevDev, menuCommandID);
                        mcs.AddCommand(menuItem);

                        menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIDStopPrevServ);
                        menuItem = new MenuCommand(Exec_StopPrevServ, menuCommandID);
                        mcs.AddCommand(menuItem);

                        menuCommandID = new CommandID(GuidList.GuidCatwsViewPkgCmdSet, (int)PkgCmdIdList.CommandIDRun3DExp);
                        menuItem = new MenuCommand(Exec_Run3DExpPltfrm, menuCommandID);
                        mcs.AddCommand(menuItem);
                    }
                }

                // CatToolServices is initialized after command registration. Its ServiceProvider
                // is used by later handlers and by QueryStatus.
                CatToolServices.Instance.Initialize(this);

                CatEventManager.Instance().CmdRequested += OnCatEventRequest;

                // Runs last inside the try, so a setup failure is mailed together with any command
                // registration error.
                PostVsixInstall();
            }
            catch (Exception e)
            {
                CatLogManager.SendMail(e, null);
            }

            // Outside the try, so a failure here propagates out of Initialize.
            if (MWebEngine.PreviewServerAlreadyStarted())
            {
                MWebEngine.InitializeNotifier();
            }
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        /// <param name="disposing"></param>
        ///
        protected override void Dispose(bool disposing)
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Dispose() of: {0}", ToString()));
            // The shared environment is cleaned before the base package releases its services.
            CatToolServices.Instance.CleanEnv();
            base.Dispose(disposing);
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // SETASSTARTPAGE from the standard command set. Guid.ToString gives lowercase digits
            // without braces, so ToUpper makes it comparable with the literal.
            const uint cmdId = (uint)VSConstants.VSStd2KCmdID.SETASSTARTPAGE;
            const string guid = "1496A755-94DE-11D0-8C3F-00C04FC2AAE2";

            if (nCmdId == cmdId && pguidCmdGroup.ToString().ToUpper() == guid)
            {
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (DoIHaveToHandle())
                {
                    var dte = CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE)) as DTE2;
                    var uiHierarchy = dte.ToolWindows.SolutionExplorer;
                    // SelectedItems is returned as an object and cast to Array. Each element is
                    // then treated as a UIHierarchyItem.
                    var selectedUiHierarchyItems = (Array)uiHierarchy.SelectedItems;

                    if (null != selectedUiHierarchyItems)
                    {
                        // Only selected project items can be start pages; a project or solution
                        // node is passed over.
                        foreach (UIHierarchyItem selUIHierItem in selectedUiHierarchyItems)
                        {
                            var projItem = selUIHierItem.Object as ProjectItem;
                            if (projItem == null)
                                continue;
                            // Sets web project properties on the item's containing project,
                            // passing the project name and the selected item's name.
                            CatwsViewTools.setMWebProjectProperties(null, projItem.ContainingProject, projItem.ContainingProject.Name, selUIHierItem.Name);
                        }
                    }
                    return VSConstants.S_OK;
                }
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }

            // Other commands are looked up among those registered in Initialize and invoked
            // directly. Unknown ones get OLECMDERR_E_NOTSUPPORTED, so the shell routes them
            // onward.
            if (GetService(typeof(IMenuCommandService)) is OleMenuCommandService mcs)
            {
                var menuCmd = mcs.FindCommand(new CommandID(pguidCmdGroup, (int)nCmdId));
                if (null != menuCmd)
                {
                    menuCmd.Invoke();
                    return VSConstants.S_OK;
                }
            }
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once MemberCanBeMadeStatic.Local
        internal bool DoIHaveToHandle()
        {
            // Constant true.
            return true;
        }

        /// <summary>
        /// Only prgCmds[0] is read and written, whatever cCmds says, so one command is resolved per
        /// call. Commands whose group is not this package's set get OLECMDERR_E_NOTSUPPORTED.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (prgCmds == null)
                throw new ArgumentNullException("prgCmds", Resources.DSWorkspaceView_QueryStatus_is_null);

            const uint cmdf = (uint)OLECMDF.OLECMDF_SUPPORTED;

            if (pguidCmdGroup != GuidList.GuidCatwsViewPkgCmdSet)
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            // The controller is resolved on demand here, because the workspace window may be
            // created after the package loads.
            if (null == _myController)
                FindController();

            // Every command in this set starts as supported only. Each case then ORs in ENABLED or
            // INVISIBLE. A case that breaks early leaves the command visible but disabled, and a
            // case that assigns INVISIBLE also clears the supported flag.
            prgCmds[0].cmdf = cmdf;

            // Then check each one
            switch (prgCmds[0].cmdID)
            {
                    // Require active doc
                case (int)PkgCmdIdList.CommandIdGoToDecl:
                case (int)PkgCmdIdList.CommandIdSwapDeclImpl:
                case (int)PkgCmdIdList.CommandIdAddComment:
                case (int)PkgCmdIdList.CommandIDctrlshiftf:
                case (int)PkgCmdIdList.CommandIdIncludeClass:
                case (int)PkgCmdIdList.CommandIdAddClass:
                    {
                        // Editor commands need an active document. Without one they are hidden,
                        // not just disabled.
                        var dte2 = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                        if (dte2 != null)
                        {
                            var oDoc = dte2.ActiveDocument;
                            if (oDoc != null)
                            {
                                prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                                break;
                            }
                        }
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_INVISIBLE;
                        break;
                    }
                case (int)PkgCmdIdList.CommandIdFullReview:
                case (int)PkgCmdIdList.CommandIdQuickReview:
                    {
                        // Review commands are hidden for non-internal licenses regardless of the
                        // document.
                        if (!CatLicenseManager.IsInternal())
                        {
                            prgCmds[0].cmdf = (uint)OLECMDF.OLECMDF_INVISIBLE;
                            break;
                        }

                        var dte2 = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                        if (dte2 != null)
                        {
                            var oDoc = dte2.ActiveDocument;
                            if (oDoc != null)
                            {
                                prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                                break;
                            }
                        }
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_INVISIBLE;
                        break;
                    }
                case (int)PkgCmdIdList.CmdidWsViewRtWnd:
                    {
                        // Runtime windows also need runtime enabled and a non-empty CATICPath
                        // variable, in addition to a populated workspace tree.
                        if (CatToolServices.Instance.DisableRuntime ||
                            string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CATICPath")))
                            break;
                        if (null == _myController) break;
                        if ((null == _myController._WSTreeView) || _myController._WSTreeView.Nodes.Count == 0)
                            break;
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                case (int)PkgCmdIdList.CmdidWsViewExplore:
                case (int)PkgCmdIdList.CmdidWsViewBtWnd:
                case (int)PkgCmdIdList.CmdidWsViewRefresh:
                case (int)PkgCmdIdList.CmdidWsComponentList:
                case (int)PkgCmdIdList.CommandIdCNextHelpViewer:
                case (int)PkgCmdIdList.CommandIdCNextObjBrowser:
                case (int)PkgCmdIdList.CommandIdmkCi:
                case (int)PkgCmdIdList.CommandIdMkMkAllWs:
                case (int)PkgCmdIdList.CommandIdMkMkPanelWs:
                case (int)PkgCmdIdList.CommandIdMkLnkAllWs:
                case (int)PkgCmdIdList.CommandIdMkRemoveDo:
                case (int)PkgCmdIdList.commandIdImportSettings:
                    {
                        // These commands need the explorer controller and a tree with at least one
                        // node; otherwise they stay disabled.
                        if (null == _myController) break;
                        if ((null == _myController._WSTreeView) || _myController._WSTreeView.Nodes.Count == 0)
                            break;
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                case (int)PkgCmdIdList.CmdidWsView:
                case (int)PkgCmdIdList.CmdidWsViewNewWs:
                    {
                        // Showing the workspace view and creating a workspace are always enabled.
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                case (int)PkgCmdIdList.CmdidWsViewOpenWs:
                    {
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                case (int)PkgCmdIdList.CommandIdNextMethod:
                case (int)PkgCmdIdList.CommandIdPrevMethod:
                    {
                        // A non-empty "tvq" value hides method navigation; an empty or missing
                        // value enables it.
                        if (!string.IsNullOrEmpty(CatToolServices.Instance.GetEnvValue("tvq")))
                            prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_INVISIBLE;
                        else
                            prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;

                        break;
                    }
                case (int)PkgCmdIdList.CommandIdIdeation:
                    {
                        // The ideation command is internal-only and hidden otherwise.
                        if (CatLicenseManager.IsInternal())
                            prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        else
                            prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_INVISIBLE;
                        break;
                    }
                case (int)PkgCmdIdList.CommandIdMkMkAllMod:
                case (int)PkgCmdIdList.CommandIdMkMkPanelMod:
                case (int)PkgCmdIdList.CommandIdMkLnkAllMod:
                case (int)PkgCmdIdList.CommandIdCheckSource:
                    {
                        if (null == _myController) break;
                        if ((null == _myController._WSTreeView) || _myController._WSTreeView.Nodes.Count == 0)
                            break;
                        var dte2 = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                        if (dte2 != null)
                        {
                            // When Solution Explorer is active, the selection will be used, so the
                            // command is enabled. Otherwise the active document's folder must
                            // start with the workspace path, ignoring case; for example,
                            // "c:\WS\Fw\" matches workspace "C:\ws".
                            if (dte2.ToolWindows.SolutionExplorer.Parent != dte2.ActiveWindow)
                            {
                                var oDoc = dte2.ActiveDocument;
                                if (oDoc != null)
                                {
                                    var fullname = oDoc.Path;
                                    if (fullname.StartsWith(CatToolServices.Instance.CurrentWorkspacePath, StringComparison.InvariantCultureIgnoreCase))
                                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                                }
                            }
                            else
                                prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        }
                        break;
                    }
                case (int)PkgCmdIdList.CommandIdWebArchiDMU:
                case (int)PkgCmdIdList.CommandIdCheckArchi:
                case (int)PkgCmdIdList.CommandIdxRefV2:
                case (int)PkgCmdIdList.CommandIdCtd:
                    {
                        // Architecture checks and cross-references are hidden for non-internal
                        // licenses, and otherwise need a populated tree.
                        if (!CatLicenseManager.IsInternal())
                        {
                            prgCmds[0].cmdf = (uint)OLECMDF.OLECMDF_INVISIBLE;
                            break;
                        }
                        if (null == _myController) break;
                        if ((null == _myController._WSTreeView) || _myController._WSTreeView.Nodes.Count == 0)
                            break;
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                case (int)PkgCmdIdList.CommandIDSet3DExpPltf:
                case (int)PkgCmdIdList.CommandIDStartPrevDev:
                case (int)PkgCmdIdList.CommandIDStopPrevServ:
                case (int)PkgCmdIdList.CommandIDRun3DExp:
                    {
                        // Web platform commands follow the same license and tree rule as the
                        // architecture commands.
                        if (!CatLicenseManager.IsInternal())
                        {
                            prgCmds[0].cmdf = (uint)OLECMDF.OLECMDF_INVISIBLE;
                            break;
                        }
                        if (null == _myController) break;
                        if ((null == _myController._WSTreeView) || _myController._WSTreeView.Nodes.Count == 0)
                            break;
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
                default:
                    {
                        // Any other id in this command set is enabled without conditions.
                        prgCmds[0].cmdf |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    }
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region "IVsInstalledProduct Members"
        public int IdBmpSplash(out uint pIdBmp)
        {
            // Fixed resource ids for the splash bitmap and, below, the About box icon.
            pIdBmp = 501;
            return VSConstants.S_OK;
        }

        public int IdIcoLogoForAboutbox(out uint pIdIco)
        {
            pIdIco = 502;
            return VSConstants.S_OK;
        }

        public int OfficialName(out string pbstrName)
        {
            // The display name depends on whether the license is internal.
            pbstrName = CatLicenseManager.IsInternal() ? "FENDELOR Rich Apps dev Studio" : "3DEXPERIENCE Open for Native Apps";
            return VSConstants.S_OK;
        }

        public int ProductDetails(out string pbstrProductDetails)
        {
            // Throws if the "QuavaNex\Analytics" collection or its ReleaseName entry is missing
            // from configuration settings.
            var settingStore = SettingsManager.GetReadOnlySettingsStore(Microsoft.VisualStudio.Settings.SettingsScope.Configuration);
            var releaseName = settingStore.GetString("QuavaNex\\Analytics", "ReleaseName");
            // The release name read from the configuration store is embedded in either the
            // external or the internal product text.
            if (!CatLicenseManager.IsInternal())
            {
                pbstrProductDetails = $"QuavaNex Rich Apps Development Studio ({releaseName})";
            }
            else
            {
                pbstrProductDetails = $"FENDELOR Rich Apps dev Studio Internal ({releaseName})";
            }

            return VSConstants.S_OK;
        }

        public int ProductID(out string pbstrPid)
        {
            // The package GUID string from the Guid attribute doubles as the product id.
            pbstrPid = GuidList.GuidCatwsViewPkgPkgString;
            return VSConstants.S_OK;
        }

        public int ExportSettings(string pszCategoryGuid, IVsSettingsWriter pSettings)
        {
            throw new InvalidProgramException("The method or operation is not implemented.");
        }


        public int ImportSettings(string pszCategoryGuid, IVsSettingsReader pSettings, uint flags, ref int pfRestartRequired)
        {
            throw new InvalidProgramException("The method or operation is not implemented.");
        }

        #endregion

    }
}
