/*
 * Builds the package's views of the current workspace from its folder layout. Frameworks are the
 * workspace's top folders apart from ToolsData, intel_a and hidden ones, and modules are their *.m
 * folders. CatGenericCommands makes a chosen folder the current workspace, moves it to the front
 * of WsMRU and sends WS_REFRESH through CatEventManager. WSExplorerPane handles that and the other
 * window requests by rebuilding its tree or opening folders. CatComponentPane lists the same
 * layout on Activate, and CatQueueCmdsPane mirrors MkmkEngine.History. All of them read the
 * workspace and services from CatToolServices.Instance, so its Initialize must have run before
 * Dte, Package or ErrorListPvd are used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.Common.Package.Services;
using QuavaNex.VisualStudio.IDE.Application.Local.Services;
using QuavaNex.VisualStudio.IDE.Business.Local.Model;

namespace QuavaNex.VisualStudio.CATWSViewBase
{
    public class CatwsViewTools
    {
        private static readonly CatwsViewTools _instance = new CatwsViewTools();
        /// <summary>
        /// Created on first use of ErrorListPvd and then kept, so every tool run adds its tasks to
        /// the same "Build Tools" provider.
        /// </summary>
        private ErrorListProvider _errorListPvd;

        public static CatwsViewTools Instance()
        {
            return _instance;
        }

        /// <summary>The extension of the module projects in ToolsData\&lt;version&gt;.</summary>
        public static string ProjectExtension => ".vcxproj";

        /// <summary>
        /// Set when the workspace changes; a session starts with it set, so the first build
        /// refreshes IntelliSense.
        /// </summary>
        public static bool IntellisenseToBeUpdated { get; set; } = true;

        /// <summary>
        /// The cast holds because CatToolServices.Initialize stores the package itself as
        /// ServiceProvider; before Initialize this is null and FindToolWindow throws.
        /// </summary>
        private static Microsoft.VisualStudio.Shell.Package Package => (Microsoft.VisualStudio.Shell.Package)CatToolServices.Instance.ServiceProvider;

        /// <summary>
        /// Unlike CatToolServices' own Dte, this one does not tolerate a missing service provider
        /// and throws a NullReferenceException.
        /// </summary>
        private static DTE Dte => (DTE)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));

        public ErrorListProvider ErrorListPvd => _errorListPvd ?? (_errorListPvd = new ErrorListProvider(CatToolServices.Instance.ServiceProvider) { ProviderName = "Build Tools" });

        /// <summary>The component list, created on first use.</summary>
        public CatComponentPane CompoWindow => (CatComponentPane)Package.FindToolWindow(typeof(CatComponentPane), 0, true);

        /// <summary>
        /// The frameworks of a workspace: its top folders but ToolsData, the runtime view
        /// (intel_a) and hidden ones.
        /// </summary>
        public static IEnumerable<string> GetFrameworks(string workspace)
        {
            // An empty or missing workspace gives an empty sequence, so CatComponentPane.Activate
            // and AddIntellisense need no check of their own.
            if (string.IsNullOrEmpty(workspace) || !Directory.Exists(workspace))
                return Enumerable.Empty<string>();
            // GetDirectories returns full paths, so the filter tests only the last name. For
            // example, in C:\ws the folders .git, ToolsData and intel_a are dropped and FwA is
            // kept. The case-insensitive sort gives the tree and the component list the same
            // order.
            return Directory.GetDirectories(workspace).Where(d =>
            {
                var name = Path.GetFileName(d);
                return !name.StartsWith(".", StringComparison.Ordinal) && !name.Equals("ToolsData", StringComparison.OrdinalIgnoreCase) && !name.Equals("intel_a", StringComparison.OrdinalIgnoreCase);
            }).OrderBy(d => d, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The modules of a framework: its folders named *.m.</summary>
        public static IEnumerable<string> GetModules(string framework)
        {
            // There is no existence check, so a missing framework folder throws
            // DirectoryNotFoundException; callers pass folders that come from GetFrameworks.
            return Directory.GetDirectories(framework, "*.m").OrderBy(d => d, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the folder the current workspace of the package and of the IDE services.
        /// </summary>
        public static void SetCurrentWorkspace(string workspace)
        {
            // Stored first, so PublishWorkspace and every later reader of CurrentWorkspacePath
            // agree. This stored value overrides the path derived from the open solution.
            CatToolServices.Instance.CurrentWorkspacePath = workspace;
            PublishWorkspace(workspace);
        }

        /// <summary>
        /// Tells the IDE services (help viewer, object browser) which workspace is shown.
        /// </summary>
        public static void PublishWorkspace(string workspace)
        {
            // Both steps are null-conditional, so with no service provider or no registered
            // IWorkspaceUIService nothing is published and no error is raised.
            var uiService = CatToolServices.Instance.ServiceProvider?.GetService(typeof(IWorkspaceUIService)) as IWorkspaceUIService;
            uiService?.SetWorkspace(new Workspace(workspace));
        }

        /// <summary>
        /// Gives the workspace's interface folders to IntelliSense: they become the IncludePath
        /// of each module project of the open solution, which is saved when asked.
        /// </summary>
        public static void AddIntellisense(string workspace, bool saveProjects)
        {
            // Keeps folders whose names end in "Interfaces" at two depths, directly under a
            // framework and directly under a module. For example, FwA\PublicInterfaces and
            // FwA\Mod1.m\LocalInterfaces are kept and FwA\src is not. Module folders are listed at
            // the first depth too, but their .m ending drops them.
            var folders = GetFrameworks(workspace).SelectMany(f => Directory.GetDirectories(f).Concat(GetModules(f).SelectMany(Directory.GetDirectories)))
                .Where(d => Path.GetFileName(d).EndsWith("Interfaces", StringComparison.Ordinal)).ToList();
            // Only projects whose file ends in .vcxproj are changed. Their IncludePath is replaced
            // by the semicolon-joined list, which is "" when no interface folders are found.
            foreach (Project project in Dte.Solution.Projects)
            {
                if (!project.FileName.EndsWith(ProjectExtension, StringComparison.OrdinalIgnoreCase))
                    continue;
                project.Properties.Item("IncludePath").Value = string.Join(";", folders);
                if (saveProjects)
                    project.Save();
            }
        }

        /// <summary>
        /// Makes the item chosen in Solution Explorer the start page of its web project.
        /// </summary>
        public static void setMWebProjectProperties(object sender, Project project, string projectName, string itemName)
        {
            try
            {
                // StartAction is set before StartPage. Any exception from these properties or from
                // the save is reported through CatLogManager instead of reaching the caller.
                project.Properties.Item("StartAction").Value = 1;
                project.Properties.Item("StartPage").Value = itemName;
                project.Save();
            }
            catch (Exception ex)
            {
                CatLogManager.SendMail(ex, projectName + ": " + itemName);
            }
        }
    }

    /// <summary>
    /// The workspace explorer: a tree of the current workspace, its frameworks and their modules.
    /// </summary>
    public class WSExplorerPane : UserControl
    {
        /// <summary>
        /// Each node's Tag holds the full path of its folder, which SelectedFolder and the
        /// AfterSelect handler read back.
        /// </summary>
        public TreeView _WSTreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ToolStrip _toolStrip = new ToolStrip { Visible = false };
        private readonly List<CATWSViewToolBarAdaptor> _adaptors = new List<CATWSViewToolBarAdaptor>();

        public WSExplorerPane()
        {
            Controls.Add(_WSTreeView);
            Controls.Add(_toolStrip);
            // Every node gets a string Tag in LoadWorkspace, so the cast holds. While
            // TrackSelection is null a selection change does nothing.
            _WSTreeView.AfterSelect += (s, e) => TrackSelection?.OnSelectChange(new Microsoft.VisualStudio.Shell.SelectionContainer { SelectedObjects = new object[] { new DirectoryInfo((string)e.Node.Tag) } });
            CatEventManager.Instance().CmdRequested += OnRequest;
            // Unsubscribing from the static manager stops it from keeping a disposed control
            // reachable and calling into it.
            Disposed += (s, e) => CatEventManager.Instance().CmdRequested -= OnRequest;
            LoadWorkspace();
        }

        /// <summary>Told of each selected node, so that the Properties window follows it.</summary>
        public ITrackSelection TrackSelection { get; set; }

        public void AddAdaptors(IEnumerable<CATWSViewToolBarAdaptor> adaptors)
        {
            // Null adaptors are dropped, so LayoutAdaptors can read each one's type.
            _adaptors.AddRange(adaptors.Where(a => a != null));
            LayoutAdaptors();
        }

        /// <summary>
        /// Falls back to the workspace path when no node is selected, for example while the tree is
        /// empty.
        /// </summary>
        private string SelectedFolder => _WSTreeView.SelectedNode?.Tag as string ?? CatToolServices.Instance.CurrentWorkspacePath;

        public void LoadWorkspace()
        {
            // The tree is cleared even when the workspace folder is missing, so a refresh after
            // the folder is deleted leaves the tree empty.
            _WSTreeView.BeginUpdate();
            _WSTreeView.Nodes.Clear();
            var workspace = CatToolServices.Instance.CurrentWorkspacePath;
            if (Directory.Exists(workspace))
            {
                // Every reload publishes the workspace again, so WS_REFRESH also brings the IDE
                // services back in step.
                CatwsViewTools.PublishWorkspace(workspace);
                // Trailing separators are trimmed so that "C:\ws\" is labelled "ws" instead of "".
                var root = _WSTreeView.Nodes.Add(Path.GetFileName(workspace.TrimEnd('\\', '/')));
                root.Tag = workspace;
                foreach (var framework in CatwsViewTools.GetFrameworks(workspace))
                {
                    var node = root.Nodes.Add(Path.GetFileName(framework));
                    node.Tag = framework;
                    foreach (var module in CatwsViewTools.GetModules(framework))
                        node.Nodes.Add(Path.GetFileName(module)).Tag = module;
                }
                root.ExpandAll();
                // Selecting the root raises AfterSelect, so the Properties window starts on the
                // workspace.
                _WSTreeView.SelectedNode = root;
            }
            _WSTreeView.EndUpdate();
        }

        private void LayoutAdaptors()
        {
            // Shows one text item per adaptor, named by its type. The strip stays hidden while
            // there are none.
            _toolStrip.Items.Clear();
            foreach (var adaptor in _adaptors)
                _toolStrip.Items.Add(adaptor.GetType().Name);
            _toolStrip.Visible = _adaptors.Count > 0;
        }

        private static void OpenFolder(string folder)
        {
            // The quotes keep a path with spaces as one argument to explorer.exe.
            if (Directory.Exists(folder))
                System.Diagnostics.Process.Start("explorer.exe", "\"" + folder + "\"");
            else
                new MessageService().Show("Folder not found: " + folder, "Workspace Explorer");
        }

        private void OnRequest(object sender, CatEventArgs args)
        {
            var workspace = CatToolServices.Instance.CurrentWorkspacePath;
            // Unknown command ids are ignored. WND_EXPLORE opens the selected folder, while
            // WND_RUNTIME and WND_BUILDTIME open folders under the workspace itself.
            switch (args.CmdId)
            {
                case CATCommands.WS_REFRESH:
                    LoadWorkspace();
                    break;
                case CATCommands.WND_EXPLORE:
                    OpenFolder(SelectedFolder);
                    break;
                case CATCommands.WND_RUNTIME:
                    OpenFolder(Path.Combine(workspace, "intel_a"));
                    break;
                case CATCommands.WND_BUILDTIME:
                    OpenFolder(Path.Combine(workspace, "ToolsData"));
                    break;
                case CATCommands.SHOW_TASKS:
                    ((DTE)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE))).ExecuteCommand("View.TaskList", "");
                    break;
                case CATCommands.PROD_SET_LAYOUT:
                    LayoutAdaptors();
                    break;
            }
        }
    }

    public static class CatGenericCommands
    {
        /// <summary>
        /// Asks for a workspace folder and makes it the current workspace.
        /// </summary>
        public static void OpenWorkspace(List<CATWSViewToolBarAdaptor> adaptors, string message)
        {
            var folder = new FileDialogService().SelectFolder(string.IsNullOrEmpty(message) ? "Open workspace" : message, CatToolServices.Instance.CurrentWorkspacePath);
            // A null folder means the dialog was cancelled.
            if (folder == null)
                return;
            if (!Directory.Exists(folder))
            {
                new MessageService().Show("Workspace not found: " + folder, "Open workspace");
                return;
            }
            Open(folder);
        }

        /// <summary>
        /// Asks for a new folder, creates it as an empty workspace and opens it.
        /// </summary>
        public static void NewWorkspace(List<CATWSViewToolBarAdaptor> adaptors, string message)
        {
            var folder = new FileDialogService().SelectFolder(string.IsNullOrEmpty(message) ? "New workspace" : message, "");
            if (folder == null)
                return;
            // A non-empty existing folder is refused, while a missing or empty one is accepted.
            // Creating ToolsData also creates the folder itself.
            if (Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any())
            {
                new MessageService().Show("The folder is not empty: " + folder, "New workspace");
                return;
            }
            Directory.CreateDirectory(Path.Combine(folder, "ToolsData"));
            Open(folder);
        }

        private static void Open(string folder)
        {
            CatwsViewTools.SetCurrentWorkspace(folder);
            var recent = WsMRU.Instance.NonScmWsRU;
            // The match ignores case, so C:\WS and c:\ws appear only once, at the front.
            recent.RemoveAll(w => string.Equals(w, folder, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, folder);
            WsMRU.Instance.Save();
            // Flagged so the next build refreshes IntelliSense for the new workspace.
            CatwsViewTools.IntellisenseToBeUpdated = true;
            // Sent last, after the workspace and the recent list are updated, so WSExplorerPane
            // reloads from the new path.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs(folder, "", CATCommands.WS_REFRESH, ""));
        }
    }

    /// <summary>
    /// Lists the current workspace's components: its frameworks and their modules.
    /// </summary>
    [Guid("A7C3E1F0-2B4D-4F6A-8C9E-0D1F2A3B4C5D")]
    public class CatComponentPane : ToolWindowPane
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };

        public CatComponentPane()
        {
            Caption = "Components";
        }

        public override IWin32Window Window => _list;

        public void Activate()
        {
            // The list is rebuilt on each Activate. Modules appear as "framework/module" below
            // their framework.
            _list.Items.Clear();
            foreach (var framework in CatwsViewTools.GetFrameworks(CatToolServices.Instance.CurrentWorkspacePath))
            {
                _list.Items.Add(Path.GetFileName(framework));
                foreach (var module in CatwsViewTools.GetModules(framework))
                    _list.Items.Add(Path.GetFileName(framework) + "/" + Path.GetFileName(module));
            }
            (Frame as IVsWindowFrame)?.Show();
        }
    }

    /// <summary>
    /// Lists the tool commands MkmkEngine has run, in order.
    /// </summary>
    [Guid("B8D4F2A1-3C5E-4A7B-9D0F-1E2A3B4C5D6E")]
    public class CatQueueCmdsPane : ToolWindowPane
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };

        public CatQueueCmdsPane()
        {
            Caption = "Tool Commands";
            // Copies the commands run before this window existed.
            _list.Items.AddRange(MkmkEngine.History.ToArray());
            // MkmkEngine.Run raises CommandRun right after History.Add, so Last is the command
            // just started.
            MkmkEngine.CommandRun += (s, e) => _list.Items.Add(MkmkEngine.History.Last());
        }

        public override IWin32Window Window => _list;
    }
}
