/*
 * Drives each package command end to end through the shared Workspace helper and checks the text
 * that comes back. Each test either calls Explorer, passing space-separated command names plus
 * optional text for dialogs, an active document and extra environment, or calls Host with a raw
 * argument string using the --solution, --doc, --select and --explorer-active switches. Assertions
 * read tagged output lines such as [DTE], [Window ...], [QueryStatus], [Exec] and [ErrorList], or
 * the files the commands wrote into the workspace.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QuavaNex.VisualStudio.Tests
{
    /// <summary>
    /// One test a job of the package, each run from the start, VsHost, on a workspace made here.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new JobTests for every test method, so each test gets its own freshly
        /// made workspace and file edits never carry from one test to the next.
        /// </summary>
        private readonly Workspace _ws = new Workspace();

        [Fact]
        public void WorkspaceExplorerShowsTheWorkspace()
        {
            // With no command given, the output holds only what the explorer shows once it has
            // loaded.
            var output = _ws.Explorer("");
            var name = "[Window Workspace Explorer] " + Path.GetFileName(_ws.Root);
            // Only lines starting with [Window are compared, in order: the root folder name, then
            // each framework followed by its .m modules, with " > " joining tree levels. FwA holds
            // ModA.m, and FwB holds ModB.m and ModC.m.
            Assert.Equal(new[] { name, name + " > FwA", name + " > FwA > ModA.m", name + " > FwB", name + " > FwB > ModB.m", name + " > FwB > ModC.m" },
                output.Split('\n').Where(l => l.StartsWith("[Window")));
            // Loading the workspace also shows its root path in the Properties window.
            Assert.Contains("[Properties] " + _ws.Root, output);
        }

        [Fact]
        public void ShowTasksOpensTheTaskList()
        {
            Assert.Contains("[DTE] ExecuteCommand View.TaskList", _ws.Explorer("CmdidWsViewTasks"));
        }

        [Fact]
        public void ComponentListIsShown()
        {
            var output = _ws.Explorer("CmdidWsComponentList");
            Assert.Contains("[Frame] Show Components", output);
            // Substring(20) removes the 20-character "[Window Components] " prefix. What remains
            // are paths relative to the root, written with '/', so a module appears as
            // framework/module.
            Assert.Equal(new[] { "FwA", "FwA/ModA.m", "FwB", "FwB/ModB.m", "FwB/ModC.m" },
                output.Split('\n').Where(l => l.StartsWith("[Window Components] ")).Select(l => l.Substring(20)));
        }

        [Fact]
        public void GoToDeclarationOpensTheHeaderAtTheClass()
        {
            // The --doc value is file:line:column.
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" --doc \"" + _ws.Shape + ":3:10\" CommandIdGoToDecl");
            Assert.Contains("[DTE] OpenFile " + _ws.Header, output);
            Assert.EndsWith("caret " + _ws.Header + ":6:1", output.Split('\n').Last(l => l.Contains("caret")).Trim());
        }

        [Fact]
        public void SwapOpensTheHeaderOfTheSource()
        {
            // Uses the same document position as the go-to test but the swap command, and only
            // checks that the header is opened.
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" --doc \"" + _ws.Shape + ":3:10\" CommandIdSwapDeclImpl");
            Assert.Contains("[DTE] OpenFile " + _ws.Header, output);
        }

        [Fact]
        public void ToggleGoesBetweenDeclarationAndImplementation()
        {
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" --doc \"" + _ws.Header + ":9:8\" CommandIDctrlshiftf");
            Assert.Contains("[DTE] OpenFile " + _ws.Shape, output);
            Assert.Contains("caret " + _ws.Shape + ":3:1", output);
            Assert.Contains("caret " + _ws.Header + ":9:1", _ws.Host("--solution \"" + _ws.Solution + "\" --doc \"" + _ws.Shape + ":3:12\" CommandIDctrlshiftf"));
        }

        [Fact]
        public void AddCommentsInsertsTheCompanyBlock()
        {
            _ws.Host("--doc \"" + _ws.Shape + ":2:1\" CommandIdAddComment");
            Assert.Equal("// COPYRIGHT ", File.ReadAllLines(_ws.Shape)[2].Substring(0, 13));
        }

        [Fact]
        public void IncludeClassAddsTheIncludeOnce()
        {
            // The command is given twice in one run. The include must sit at index 1 and appear
            // exactly once, so the second call adds nothing.
            _ws.Host("--doc \"" + _ws.Shape + ":8:6\" CommandIdIncludeClass CommandIdIncludeClass");
            var lines = File.ReadAllLines(_ws.Shape);
            Assert.Equal("#include \"Other.h\"", lines[1]);
            Assert.Single(lines, l => l.Contains("Other.h"));
        }

        [Fact]
        public void AddClassCreatesHeaderAndSourceInTheModule()
        {
            // The typed input Circle becomes the class name. Because the caret is in a file of
            // ModA.m, the header goes to that module's LocalInterfaces folder, the source goes to
            // its src folder, and the new .cpp is opened.
            var output = _ws.Host("--doc \"" + _ws.Shape + ":1:1\" CommandIdAddClass", "Circle\n");
            Assert.Contains("class Circle", File.ReadAllText(Path.Combine(_ws.Root, "FwA", "ModA.m", "LocalInterfaces", "Circle.h")));
            Assert.Contains("Circle::Circle()", File.ReadAllText(Path.Combine(_ws.Root, "FwA", "ModA.m", "src", "Circle.cpp")));
            Assert.Contains("[DTE] OpenFile " + Path.Combine(_ws.Root, "FwA", "ModA.m", "src", "Circle.cpp"), output);
        }

        [Fact]
        public void NextAndPreviousMethodMoveTheCaret()
        {
            Assert.Contains("caret " + _ws.Shape + ":9:1", _ws.Host("--doc \"" + _ws.Shape + ":5:1\" CommandIdNextMethod"));
            Assert.Contains("caret " + _ws.Shape + ":4:1", _ws.Host("--doc \"" + _ws.Shape + ":8:1\" CommandIdPrevMethod"));
        }

        [Fact]
        public void HelpViewerGoesAsFarAsWpfAllows()
        {
            // The run counts as reaching the WPF view when its output names the
            // PresentationFramework assembly.
            Assert.Contains("PresentationFramework", _ws.Explorer("CommandIdCNextHelpViewer", doc: _ws.Shape + ":3:6"));
        }

        [Fact]
        public void ObjectBrowserGoesAsFarAsWpfAllows()
        {
            Assert.Contains("PresentationFramework", _ws.Explorer("CommandIdCNextObjBrowser"));
        }

        [Fact]
        public void NewWorkspaceCreatesAndRecordsIt()
        {
            // Appending "new" to the root string gives a sibling folder, not a child. The typed
            // input answers the folder prompt.
            var created = _ws.Root + "new";
            _ws.Explorer("CmdidWsViewNewWs", created + "\n");
            Assert.True(Directory.Exists(Path.Combine(created, "ToolsData")));
            // The most-recent list under the home .config folder must have the new path as its
            // first line.
            Assert.Equal(created, File.ReadAllLines(Path.Combine(_ws.Home, ".config", "QuavaNex", "WsMRU.txt"))[0]);
        }

        [Fact]
        public void OpenWorkspaceLoadsAndRecordsIt()
        {
            // A second Workspace supplies another real tree to open. Its ModC.m must appear, and
            // its root must head the MRU file kept under this test's home.
            var other = new Workspace();
            var output = _ws.Explorer("CmdidWsViewOpenWs", other.Root + "\n");
            Assert.Contains("[Window Workspace Explorer] " + Path.GetFileName(other.Root) + " > FwB > ModC.m", output);
            Assert.Equal(other.Root, File.ReadAllLines(Path.Combine(_ws.Home, ".config", "QuavaNex", "WsMRU.txt"))[0]);
        }

        [Fact]
        public void RefreshReloadsTheTree()
        {
            var output = _ws.Explorer("CmdidWsViewRefresh");
            Assert.Contains(Workspace.Ran("CmdidWsViewRefresh"), output);
            // Exactly two Properties lines must name the root: one from the first load and one
            // from the reload. A refresh that did not reload would leave only one.
            Assert.Equal(2, Regex.Matches(output, Regex.Escape("[Properties] " + _ws.Root)).Count);
        }

        [Fact]
        public void ExploreOpensTheSelectedFolder()
        {
            // With nothing selected, Explore opens the workspace root.
            Assert.Contains("[Explorer] " + _ws.Root, _ws.Explorer("CmdidWsViewExplore"));
            var module = Path.Combine(_ws.Root, "FwB", "ModC.m");
            // "Select:ModC.m" picks that module node before Explore runs. This updates Properties
            // and makes Explore open the module folder instead of the root.
            var output = _ws.Explorer("Select:ModC.m CmdidWsViewExplore");
            Assert.Contains("[Properties] " + module, output);
            Assert.Contains("[Explorer] " + module, output);
        }

        [Fact]
        public void RuntimeAndBuildTimeWindowsOpenTheirFolders()
        {
            // Two commands run in one session: the runtime window opens intel_a under the root and
            // the build-time window opens ToolsData.
            var output = _ws.Explorer("CmdidWsViewRtWnd CmdidWsViewBtWnd");
            Assert.Contains("[Explorer] " + Path.Combine(_ws.Root, "intel_a"), output);
            Assert.Contains("[Explorer] " + Path.Combine(_ws.Root, "ToolsData"), output);
        }

        [Fact]
        public void EnvironmentShowsTheTckEnvironment()
        {
            // The pattern lets any number of lines follow the Environment line before the
            // mkmkbuild entry, so the variable may sit anywhere in the message box text.
            Assert.Matches(@"\[MessageBox\] Environment: [^\n]*\n?(.*\n)*mkmkbuild=621512345", _ws.Explorer("CommandIdEnvVariables"));
        }

        [Fact]
        public void ImportSettingsImportsTheShippedFile()
        {
            // In this verbatim string the doubled quotes stand for single quotes, and any path may
            // come before the settings file name.
            Assert.Matches(@"ExecuteCommand Tools.ImportandExportSettings /import:"".*FENDELOR.vssettings""", _ws.Explorer("commandIdImportSettings"));
        }

        [Fact]
        public void BuildWorkspacePutsTheBrokenLineInTheErrorList()
        {
            var output = _ws.Explorer("CommandIdMkMkAllWs");
            // The workspace build runs mkmk -a from the root.
            Assert.Contains("> mkmk -a  (in " + _ws.Root + ")", output);
            Assert.Contains("[ErrorList] Error " + Path.Combine(_ws.Root, "FwB", "ModB.m", "src", "Bad.cpp") + "(3):", output);
            Assert.Single(output.Split('\n'), l => l.StartsWith("[ErrorList]"));
        }

        [Fact]
        public void BuildWorkspaceWithPanelUsesTheChosenOptions()
        {
            var output = _ws.Explorer("CommandIdMkMkPanelWs", "-j 2\n");
            // The panel text "-j 2" comes before the -a flag that the workspace build adds.
            Assert.Contains("> mkmk -j 2 -a  (in " + _ws.Root + ")", output);
        }

        [Fact]
        public void BuildSelectionBuildsTheActiveDocumentsFolder()
        {
            var output = _ws.Explorer("CommandIdMkMkAllMod", doc: _ws.Shape);
            // With an active document, the build runs in that document's folder. No error is
            // listed because Bad.cpp lives in ModB.m, outside that folder.
            Assert.Contains("> mkmk -a  (in " + Path.GetDirectoryName(_ws.Shape) + ")", output);
            Assert.DoesNotContain("[ErrorList]", output);
        }

        [Fact]
        public void BuildSelectionNeedsADocumentInTheWorkspaceUnlessSolutionExplorerHasFocus()
        {
            var outside = Path.Combine(Path.GetTempPath(), "outside.cpp");
            File.WriteAllText(outside, "");
            // A document outside the workspace leaves the command supported but not enabled, since
            // the status line ends right after OLECMDF_SUPPORTED.
            Assert.Contains("[QueryStatus] CommandIdMkMkAllMod: OLECMDF_SUPPORTED\n", _ws.Explorer("CommandIdMkMkAllMod", doc: outside));
            // CmdidWsView gives the explorer focus first, with --explorer-active set.
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" --doc \"" + _ws.Shape + "\" --explorer-active CmdidWsView CommandIdMkMkAllMod");
            // The build then runs at the root, shown with a trailing separator, even though a
            // workspace document is open.
            Assert.Contains("> mkmk -a  (in " + _ws.Root + Path.DirectorySeparatorChar + ")", output);
        }

        [Fact]
        public void BuildSelectionWithPanelCancelledRunsNothing()
        {
            // The third positional argument is the active document. Answering cancel closes the
            // options dialog, and no mkmk line may follow.
            var output = _ws.Explorer("CommandIdMkMkPanelMod", "cancel\n", _ws.Shape);
            Assert.Contains("[Dialog] Build options -> cancel", output);
            Assert.DoesNotContain("> mkmk", output);
        }

        [Fact]
        public void LinkSelectionAndWorkspaceRunTheLinker()
        {
            // Both link commands run in one session with the document active.
            var output = _ws.Explorer("CommandIdMkLnkAllMod CommandIdMkLnkAllWs", doc: _ws.Shape);
            // Module link runs mklnk with no flag in the document's folder, while workspace link
            // runs mklnk -a at the root.
            Assert.Contains("mklnk  in " + Path.GetDirectoryName(_ws.Shape), output);
            Assert.Contains("mklnk -a in " + _ws.Root, output);
        }

        [Fact]
        public void CleanAndMkCiRunInTheWorkspace()
        {
            // Both commands run with -a at the workspace root.
            var output = _ws.Explorer("CommandIdMkRemoveDo CommandIdmkCi");
            Assert.Contains("mkremovedo -a in " + _ws.Root, output);
            Assert.Contains("mkCi -a in " + _ws.Root, output);
        }

        [Fact]
        public void CheckSourceChecksTheWorkspaceOnNewBuildsAndTheFileOnOld()
        {
            Assert.Contains("mkCheckSource -a in " + _ws.Root, _ws.Explorer("CommandIdCheckSource", doc: _ws.Shape));
            // Setting TCK_MKMKBUILD to a lower build number than the default switches from -a to
            // -s with the document path, still run from the root.
            Assert.Contains("mkCheckSource -s " + _ws.Shape + " in " + _ws.Root, _ws.Explorer("CommandIdCheckSource", doc: _ws.Shape, environment: "TCK_MKMKBUILD=600000000"));
        }

        [Fact]
        public void InternalCommandsAreHiddenAndNotRun()
        {
            var commands = new[] { "CommandIdCheckArchi", "CommandIdWebArchiDMU", "CommandIdxRefV2", "CommandIdQuickReview", "CommandIdFullReview", "CommandIdIdeation",
                "CommandIDSet3DExpPltf", "CommandIDStartPrevDev", "CommandIDStopPrevServ", "CommandIDRun3DExp" };
            var output = _ws.Explorer(string.Join(" ", commands), doc: _ws.Shape);
            // Single throws unless each command has exactly one QueryStatus line. That line must
            // carry OLECMDF_INVISIBLE, and the Exec report must say the command was not run.
            foreach (var command in commands)
            {
                Assert.Contains("[QueryStatus] " + command + ": ", output.Split('\n').Single(l => l.StartsWith("[QueryStatus] " + command + ":")));
                Assert.Contains("OLECMDF_INVISIBLE", output.Split('\n').Single(l => l.StartsWith("[QueryStatus] " + command + ":")));
                Assert.Contains("[Exec] " + command + " not run", output);
            }
        }

        [Fact]
        public void SetAsStartPageSetsTheWebProjectProperties()
        {
            // --select names a solution item as module/file. Choosing Start.html sets the module
            // project's StartPage to that file name, and Exec returns 0.
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" --select ModA.m/Start.html SetAsStartPage");
            Assert.Contains("[Project ModA.m] StartPage = Start.html", output);
            Assert.Contains("[Exec] SetAsStartPage -> 0", output);
            // Selecting the module itself also returns 0, so a selection that is not a file is not
            // reported as a failure.
            Assert.Contains("[Exec] SetAsStartPage -> 0", _ws.Host("--solution \"" + _ws.Solution + "\" --select ModA.m SetAsStartPage"));
        }
    }
}
