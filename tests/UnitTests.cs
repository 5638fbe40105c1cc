/*
 * Calls the parts the commands rely on directly in the test process. These include error-line
 * parsing, the build option string, the TCK environment, the env file timestamp rule, saved
 * settings, the request event bus, the explorer tree, the caret and include helpers, the workspace
 * services and the help search. Several tests touch process-wide state such as
 * CatToolServices.Instance, Settings.Default, CatEventManager.Instance() and environment
 * variables, and put back what they change before returning. The help search gets its DTE objects
 * from Castle DynamicProxy interface proxies, whose Recorder interceptor logs Navigate calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using EnvDTE;
using EnvDTE80;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.CATWSViewBase;
using QuavaNex.VisualStudio.CATWSViewPkg.Services;
using QuavaNex.VisualStudio.Common.Foundation.Services;
using QuavaNex.VisualStudio.Common.Package.Services;
using QuavaNex.VisualStudio.IDE.Application.Local.Services;
using QuavaNex.VisualStudio.IDE.Application.Shell.ViewModels;
using Xunit;
using Settings = QuavaNex.VisualStudio.CATSCMBase.Properties.Settings;

namespace QuavaNex.VisualStudio.Tests
{
    /// <summary>
    /// The rules the jobs rest on, run in this process.
    /// </summary>
    public class UnitTests
    {
        private readonly Workspace _ws = new Workspace();
        /// <summary>
        /// The extension's intel_a folder, where the env file is looked for.
        /// </summary>
        private static string ExtensionFolder => Path.Combine(CatToolServices.ExtensionPath, "intel_a");

        /// <summary>
        /// Writes a shell script into the workspace that prints mkmkbuild=1, then returns its path.
        /// </summary>
        private string TckInit()
        {
            var path = _ws.Write("tck_init", "#!/bin/sh\necho mkmkbuild=1\n");
            // WaitForExit makes sure chmod has finished, so the script is executable before it is
            // used.
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        [Fact]
        public void ErrorLinesBecomeTasksAndOtherLinesDoNot()
        {
            var error = MkmkEngine.ParseErrorLine("/w/a.cpp(12): error 'x' was not declared", "/w");
            Assert.Equal(("/w/a.cpp", 11, "'x' was not declared"), (error.Document, error.Line, error.Text));
            Assert.Equal(Microsoft.VisualStudio.Shell.TaskErrorCategory.Warning, MkmkEngine.ParseErrorLine("b.h(3) : warning: unused", "/w").ErrorCategory);
            // A relative file name is joined to the base folder, and "warning" sets the Warning
            // category.
            Assert.Equal(Path.Combine("/w", "b.h"), MkmkEngine.ParseErrorLine("b.h(3) : warning: unused", "/w").Document);
            // A progress line with no position yields null rather than a task.
            Assert.Null(MkmkEngine.ParseErrorLine("Compiling /w/a.cpp", "/w"));
        }

        [Fact]
        public void OptionStringFollowsTheChoices()
        {
            // Debug adds -g, Update false adds nothing, and the Others text is trimmed, giving "-g
            // -j 4". Default options give an empty string.
            using (var dlg = new MkMkOptionDlg(new MkmkOptions { Debug = true, Update = false, Others = " -j 4 " }))
                Assert.Equal("-g -j 4", dlg.GetFullOptions());
            using (var dlg = new MkMkOptionDlg(new MkmkOptions()))
                Assert.Equal("", dlg.GetFullOptions());
        }

        [Fact]
        public void TckInitStandInEnvironmentIsKeptAndCleanedAway()
        {
            var before = Environment.GetEnvironmentVariable("PATH");
            // Climbs three folders up from the test output to reach the tck command folder of the
            // test project.
            var tools = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "tck", "intel_a", "code", "command"));
            CatToolServices.Instance.TckInit(Path.Combine(tools, "tck_init"));
            Assert.Equal("621512345", CatToolServices.Instance.GetEnvValue("mkmkbuild"));
            // After TckInit, that folder leads PATH, so FindTool resolves mkmk there.
            Assert.StartsWith(tools + ":", Environment.GetEnvironmentVariable("PATH"));
            Assert.Equal(Path.Combine(tools, "mkmk"), MkmkEngine.FindTool("mkmk"));
            // A variable the script never sets reads as null.
            Assert.Null(CatToolServices.Instance.GetEnvValue("tvq"));
            // CleanEnv drops the kept values, restores PATH and clears CATICPath.
            CatToolServices.Instance.CleanEnv();
            Assert.Null(CatToolServices.Instance.GetEnvValue("mkmkbuild"));
            Assert.Equal(before, Environment.GetEnvironmentVariable("PATH"));
            Assert.Null(Environment.GetEnvironmentVariable("CATICPath"));
        }

        [Fact]
        public void EnvFileNewerThanTckInitFollowsFileTimesAndOverwrite()
        {
            // The saved setting is restored in finally, so a failure still leaves the real tckinit
            // path for other tests.
            var saved = Settings.Default.tckinit;
            try
            {
                Settings.Default.tckinit = TckInit();
                var envFile = Path.Combine(ExtensionFolder, "FENDELORRichApps.txt");
                Directory.CreateDirectory(ExtensionFolder);
                File.WriteAllText(envFile, "A=1\n");
                // Moving the script's write time back an hour makes the just-written env file the
                // newer one.
                File.SetLastWriteTimeUtc(Settings.Default.tckinit, DateTime.UtcNow.AddHours(-1));
                Assert.True(CatToolServices.IsEnvFileNewerThanTckInit());
                // OverwriteTckInitPath records TCK_INIT in the env file, after which the check
                // returns false. It also returns false once the env file is deleted.
                CatToolServices.OverwriteTckInitPath(Settings.Default.tckinit, "");
                Assert.False(CatToolServices.IsEnvFileNewerThanTckInit());
                Assert.Contains("TCK_INIT=" + Settings.Default.tckinit, File.ReadAllLines(envFile));
                File.Delete(envFile);
                Assert.False(CatToolServices.IsEnvFileNewerThanTckInit());
            }
            finally
            {
                Settings.Default.tckinit = saved;
            }
        }

        [Fact]
        public void SettingSurvivesSaveAndAFreshLoad()
        {
            var saved = Settings.Default.companyName;
            Settings.Default.companyName = "Tested Company";
            Settings.Default.Save();
            // new Settings() reads the stored values again, so equality shows that Save persisted
            // the value and did not only keep it in memory.
            Assert.Equal("Tested Company", new Settings().companyName);
            Settings.Default.companyName = saved;
            Settings.Default.Save();
        }

        [Fact]
        public void RequestsReachSubscribersAndTheLicenceRefuses()
        {
            var seen = new List<string>();
            CatEventHandler handler = (s, e) => seen.Add(e.CmdId + ":" + e.Param);
            CatEventManager.Instance().CmdRequested += handler;
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WND_EXPLORE, "0"));
            // The handler is removed right after the send, so the singleton manager no longer
            // holds this test's list.
            CatEventManager.Instance().CmdRequested -= handler;
            Assert.Equal(new[] { "WND_EXPLORE:0" }, seen);
            Assert.False(CatLicenseManager.IsInternal());
        }

        [Fact]
        public void ExplorerTreeListsFrameworksAndModulesAndRefreshes()
        {
            // The path is set before the pane is built and cleared after the using block.
            CatToolServices.Instance.CurrentWorkspacePath = _ws.Root;
            using (var pane = new WSExplorerPane())
            {
                // The tree has a single root node, with frameworks under it and modules under each
                // framework.
                var root = pane._WSTreeView.Nodes.Cast<System.Windows.Forms.TreeNode>().Single();
                Assert.Equal(new[] { "FwA", "FwB" }, root.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "ModB.m", "ModC.m" }, root.Nodes[1].Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
                Directory.CreateDirectory(Path.Combine(_ws.Root, "FwA", "ModD.m"));
                // Sending WS_REFRESH through the event manager makes the open pane rebuild, so the
                // new ModD.m appears after ModA.m.
                CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.WS_REFRESH, ""));
                Assert.Equal(new[] { "ModA.m", "ModD.m" }, pane._WSTreeView.Nodes[0].Nodes[0].Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
            }
            CatToolServices.Instance.CurrentWorkspacePath = null;
        }

        [Fact]
        public void WordAtTheCaretAndTheIncludeRule()
        {
            Assert.Equal("Shape", CatNavig.WordAt("int Shape::Area()", 5));
            Assert.Equal("Shape", CatNavig.WordAt("int Shape::Area()", 10));
            Assert.Equal("", CatNavig.WordAt("a  b", 3));
            var lines = new[] { "#include \"A.h\"", "#include \"B.h\"", "", "int x;" };
            // IncludeInsertIndex returns 2, the index after the last of two includes. It returns
            // -1 when that class's header is already included, and 0 when the file has no include.
            Assert.Equal(2, CatNavig.IncludeInsertIndex(lines, "C"));
            Assert.Equal(-1, CatNavig.IncludeInsertIndex(lines, "B"));
            Assert.Equal(0, CatNavig.IncludeInsertIndex(new[] { "int x;" }, "C"));
        }

        [Fact]
        public void HeaderLookupPrefersInterfaceFoldersAndMethodSearchGoesBothWays()
        {
            // A second Shape.h is written under src, yet the lookup still returns the workspace's
            // Header. A missing name gives null.
            _ws.Write("FwB/ModB.m/src/Shape.h", "");
            Assert.Equal(_ws.Header, CatNavig.FindInWorkspace(_ws.Root, "Shape.h"));
            Assert.Null(CatNavig.FindInWorkspace(_ws.Root, "Missing.h"));
            var lines = File.ReadAllLines(_ws.Shape);
            // FindLine scans from a start index, forward when the flag is true. From 5 forward it
            // finds 9, from 7 backward it finds 4, and from 9 forward it gives 0.
            Assert.Equal(9, CatNavig.FindLine(lines, "^{", 5, true));
            Assert.Equal(4, CatNavig.FindLine(lines, "^{", 7, false));
            Assert.Equal(0, CatNavig.FindLine(lines, "^{", 9, true));
        }

        [Fact]
        public void WorkspaceUIServiceSettersReachTheWorkspaceService()
        {
            var service = new WorkspaceService(new FileService(), new ADLProvider.Services.LocalClientLegacyService());
            var ui = new LocalWorkspaceUIService(new MessageService(), service);
            // The UI service setters write through to the WorkspaceService passed in.
            ui.SetWorkspace(new IDE.Business.Local.Model.Workspace(_ws.Root));
            ui.SetBuildTime("intel_b");
            ui.SetRunTime("intel_a");
            Assert.Equal((_ws.Root, "intel_b", "intel_a"), (service.CurrentWorkspace.Path, service.BuildTimeArchitecture, service.RunTimeArchitecture));
            // The object browser model built on that service lists one class: the class name, two
            // spaces, then its header in parentheses.
            Assert.Equal(new[] { "Shape  (Shape.h)" }, new ObjectBrowserViewModel(service).Classes);
        }

        [Fact]
        public void HelpSearchFindsNamesFirstThenText()
        {
            var navigated = new List<string>();
            // The ItemOperations proxy records each Navigate URL. The DTE2 proxy returns that
            // ItemOperations from get_ItemOperations, so navigation by VsBrowserService ends up in
            // the list.
            var operations = (ItemOperations)new ProxyGenerator().CreateInterfaceProxyWithoutTarget(typeof(ItemOperations), new Recorder(navigated));
            var dte = (DTE2)new ProxyGenerator().CreateInterfaceProxyWithoutTarget(typeof(DTE2), new Recorder(navigated, operations));
            _ws.Write("intel_a/doc/Circle.txt", "A circle is a Shape.");
            var service = new WorkspaceService(new FileService(), new ADLProvider.Services.LocalClientLegacyService());
            service.SetWorkspace(new IDE.Business.Local.Model.Workspace(_ws.Root));
            var model = new HelpViewerViewModel(service, new HelpViewerOptionViewModel(new FileDialogService(), new MessageService()), new QuavaNex.VisualStudio.Common.Infrastructure.CommandLine.CommandLineClient(), new MessageService(), new VsBrowserService(dte));
            model.Reload();
            model.SearchText = "shape";
            // The lower-case term finds both Shape.html and Circle.txt, whose text contains
            // "Shape".
            model.Search();
            // The file named after the term ranks before the text match, and only that first
            // result is navigated to.
            Assert.Equal(new[] { "Shape.html", "Circle.txt" }, model.Results.Select(Path.GetFileName));
            Assert.Equal(new[] { new Uri(Path.Combine(_ws.Root, "intel_a", "doc", "Shape.html")).AbsoluteUri }, navigated);
        }

        /// <summary>
        /// Intercepts every call on a targetless proxy. It records Navigate's first argument and
        /// answers the ItemOperations getter.
        /// </summary>
        private sealed class Recorder : IInterceptor
        {
            private readonly List<string> _navigated;
            private readonly ItemOperations _operations;

            public Recorder(List<string> navigated, ItemOperations operations = null)
            {
                _navigated = navigated;
                _operations = operations;
            }

            public void Intercept(IInvocation invocation)
            {
                if (invocation.Method.Name == "Navigate")
                    _navigated.Add((string)invocation.Arguments[0]);
                // A proxy without a target has no method body to run, so ReturnValue is set on
                // each call. get_ItemOperations is the property getter's method name, and every
                // other call returns null.
                invocation.ReturnValue = invocation.Method.Name == "get_ItemOperations" ? _operations : null;
            }
        }
    }
}
