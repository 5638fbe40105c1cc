/*
 * Checks behaviour that spans the whole package rather than single commands. This covers service
 * promotion and product registration at start, the preview notifier, toolbar adaptors read from
 * the registry, command status rules, clean-up on close, and the files written on a first run.
 * Each test runs the host through a fresh Workspace and reads its tagged output. Some tests also
 * inspect files under the root's ".install" folder, or registry keys they create and remove around
 * the run.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QuavaNex.VisualStudio.Tests
{
    /// <summary>
    /// The package's own rules, from the start: Initialize, QueryStatus, the first run, the
    /// shell property change, the installed product.
    /// </summary>
    public class PackageTests
    {
        private readonly Workspace _ws = new Workspace();
        /// <summary>
        /// Install files sit beside the workspace, in a folder named after the root plus
        /// ".install", under intel_a.
        /// </summary>
        private string Installed(string file) => Path.Combine(_ws.Root + ".install", "intel_a", file);

        [Fact]
        public void InitializePromotesTheServicesAndAnswersAsInstalledProduct()
        {
            var output = _ws.Host("");
            // The promoted-service lines are joined so that one Contains per name covers all of
            // them.
            foreach (var service in new[] { "CATWSInterop.SCATToolServices", "Shell.Services.IWorkspaceShell", "Local.Services.IWorkspaceService", "Local.Services.IWorkspaceUIService" })
                Assert.Contains(service, string.Join("\n", output.Split('\n').Where(l => l.StartsWith("[Shell] promoted service"))));
            // The product line is matched on its fixed id, splash and icon numbers. The name
            // captured before them must be the full product name, not the shorter FENDELOR form.
            var product = System.Text.RegularExpressions.Regex.Match(output, @"\[Product\] (.+) \| id d2a4c8e1-5f3b-4a6c-9e7d-1b2c3d4e5f60 \| splash 501 \| icon 502");
            Assert.True(product.Success);
            Assert.NotEqual("FENDELOR Rich Apps dev Studio", product.Groups[1].Value);
            Assert.Contains("[Product] QuavaNex Rich Apps Development Studio (R2026x)", output);
            Assert.DoesNotContain("ERROR REPORT", output);
        }

        [Fact]
        public void InitializeShowsTheNotifierOnlyWhenThePreviewServerAnswers()
        {
            // Without a preview server running, no notifier is shown.
            Assert.DoesNotContain("notifier shown", _ws.Host(""));
            var server = _ws.StartPreviewServer();
            try
            {
                // With a server started by the Workspace, the host finds it on port 8765 and shows
                // the notifier.
                Assert.Contains("Preview server on port 8765: notifier shown", _ws.Host(""));
            }
            finally
            {
                // The finally block kills the server process even when the assertion fails, so it
                // does not outlive the test.
                server.Kill();
            }
        }

        [Fact]
        public void RegisteredAdaptorsAreLaidOutInTheExplorer()
        {
            const string key = @"Software\Microsoft\VisualStudio\17.0\QuavaNex\VisualPackage\1.0.0.0";
            // This key names an Engine type, while the NoEngine key below has no value. Only the
            // key with an engine yields a toolbar button.
            using (var adaptor = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key + @"\Base"))
                adaptor.SetValue("Engine", "QuavaNex.VisualStudio.CATWSViewBase.CATWSViewToolBarAdaptor, CATWSViewBase");
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key + @"\NoEngine").Dispose();
            try
            {
                var output = _ws.Explorer("");
                Assert.Single(output.Split('\n'), l => l.StartsWith("[Window Workspace Explorer] button"));
                Assert.Contains("[Window Workspace Explorer] button CATWSViewToolBarAdaptor", output);
            }
            finally
            {
                // Deleting the QuavaNex tree removes both subkeys written above.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\VisualStudio\17.0\QuavaNex");
            }
        }

        [Fact]
        public void DisposeCleansTheTckEnvironment()
        {
            var output = _ws.Explorer("CmdidWsViewRtWnd");
            Assert.Contains("[QueryStatus] CmdidWsViewRtWnd: OLECMDF_SUPPORTED, OLECMDF_ENABLED", output);
            // The status line is checked while the package is up. The close line shows CATICPath
            // with no value once the package has shut down.
            Assert.Contains("[Host] package closed; CATICPath=\n", output);
        }

        [Fact]
        public void UnknownCommandIsNotSupported()
        {
            // 0x999 is not a package command, so Exec returns the error code shown instead of
            // running anything.
            Assert.Contains("[Exec] 0x999 -> -2147221248", _ws.Host("0x999"));
        }

        [Fact]
        public void QueryStatusNeedsADocumentForEditorCommandsAndTheTreeForBuilds()
        {
            // With a solution but no document, the editor command is hidden and the workspace
            // build is supported but disabled, since nothing follows SUPPORTED. Creating a
            // workspace stays enabled.
            var output = _ws.Host("--solution \"" + _ws.Solution + "\" CommandIdGoToDecl CommandIdMkMkAllWs CmdidWsViewNewWs");
            Assert.Contains("[QueryStatus] CommandIdGoToDecl: OLECMDF_SUPPORTED, OLECMDF_INVISIBLE", output);
            Assert.Contains("[QueryStatus] CommandIdMkMkAllWs: OLECMDF_SUPPORTED\n", output);
            Assert.Contains("[QueryStatus] CmdidWsViewNewWs: OLECMDF_SUPPORTED, OLECMDF_ENABLED", output);
        }

        [Fact]
        public void FirstRunWritesTheEnvironmentFiles()
        {
            var output = _ws.Host("");
            Assert.Equal(Path.Combine(_ws.Root + ".install", "intel_a"), File.ReadAllText(Installed("EnvDir.txt")));
            Assert.Equal("FENDELORRichApps", File.ReadAllText(Installed("EnvName.txt")));
            Assert.StartsWith("CATInstallPath=", File.ReadAllText(Installed("FENDELORRichApps.txt")));
            Assert.True(File.Exists(Installed("reffiles/ProductLines")));
            Assert.True(File.Exists(Installed("reffiles/registry/Sample.reg")));
            var usertype = File.ReadAllLines(Path.Combine(_ws.Root + ".install", "Common7", "IDE", "usertype.dat"));
            // Subset checks that every line of the shipped default appears in the install's
            // usertype.dat, compared as sets, so order and extra lines do not matter.
            Assert.Subset(usertype.ToHashSet(), File.ReadAllLines(Installed("resources/VisualStudio/DefaultUsertype.dat")).ToHashSet());
            Assert.DoesNotContain("get_VsInstallDir", output);
        }

        [Fact]
        public void EndOfFirstRunUpdatesTheEnvFileOnceAndBindsShortcuts()
        {
            // EndZombie is sent twice, yet the env file must still hold a single
            // RADECATSettingPath line.
            var output = _ws.Host("EndZombie EndZombie");
            Assert.Single(File.ReadAllLines(Installed("FENDELORRichApps.txt")), l => l.StartsWith("RADECATSettingPath="));
            Assert.Contains("[Commands] Edit.GotoHeader3DS (265) bound to Text Editor::ctrl+t", output);
            Assert.Contains("[DTE] ExecuteCommand Tools.Options 5C15634A-0901-4d9f-B1D3-6485C45D0A3E", output);
            var late = new Workspace();
            // A fresh workspace run with --after-startup and no EndZombie must reach the same
            // shortcut binding and env line.
            Assert.Contains("[Commands] Edit.GotoHeader3DS (265) bound to Text Editor::ctrl+t", late.Host("--after-startup"));
            Assert.Contains("RADECATSettingPath=", File.ReadAllText(Path.Combine(late.Root + ".install", "intel_a", "FENDELORRichApps.txt")));
        }
    }
}
