using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.Common.Infrastructure.CommandLine;
using QuavaNex.VisualStudio.Common.Package.Services;

namespace QuavaNex.VisualStudio.CATWSViewBase
{
    /// <summary>
    /// Runs the toolkit's build tools, found on the tck environment's PATH, under that
    /// environment. Their output goes to the "Build Tools" output pane; each error or warning
    /// line becomes a task of the error list.
    /// </summary>
    public static class MkmkEngine
    {
        private static readonly Regex ErrorLine = new Regex(@"^\s*(?<file>[^()]+?)\((?<line>\d+)\)\s*:\s*(?<kind>error|warning)\b:?\s*(?<text>.*)$", RegexOptions.IgnoreCase);
        private static Guid _paneGuid = new Guid("3F8E5C1A-7D2B-4E6F-9A0C-1B2D3E4F5A6B");

        /// <summary>The tool commands run so far, in order.</summary>
        public static List<string> History { get; } = new List<string>();

        public static event EventHandler CommandRun;

        /// <summary>Builds; runs MkRtv afterwards when asked.</summary>
        public static void Mkmk(string folder, string options, bool runMkRtv)
        {
            Run("mkmk", folder, options);
            if (runMkRtv)
                MkRtv("");
        }

        /// <summary>Links; runs MkRtv afterwards when asked.</summary>
        public static void Mklnk(string folder, string options, bool runMkRtv)
        {
            Run("mklnk", folder, options);
            if (runMkRtv)
                MkRtv("");
        }

        /// <summary>Updates the runtime view of the folder, "" for the current workspace.</summary>
        public static void MkRtv(string folder)
        {
            Run("mkrtv", string.IsNullOrEmpty(folder) ? CatToolServices.Instance.CurrentWorkspacePath : folder, "");
        }

        public static void CleanBuild(string folder, string options)
        {
            Run("mkremovedo", folder, options);
        }

        public static void MkCi(string folder, string options)
        {
            Run("mkCi", folder, options);
        }

        /// <summary>Checks the sources named by the options ("-s file").</summary>
        public static void MkCheckSource(string folder, string options)
        {
            Run("mkCheckSource", folder, options);
        }

        /// <summary>Checks the whole folder in one call, as newer toolkits do.</summary>
        public static void MkCheckSourceAll(string folder, string options)
        {
            Run("mkCheckSource", folder, options);
        }

        /// <summary>Shows the tck environment, one NAME=VALUE pair a line.</summary>
        public static void ManageEnvironment()
        {
            var environment = CatToolServices.Instance.Environment;
            var text = environment.Count == 0 ? "No tck environment is loaded." : string.Join(Environment.NewLine, environment.Select(p => p.Key + "=" + p.Value));
            new MessageService().Show(text, "Environment");
        }

        /// <summary>
        /// Imports the Visual Studio settings that the extension ships (intel_a\resources\VisualStudio\*.vssettings).
        /// </summary>
        public static void ImportSettings()
        {
            var folder = Path.Combine(CatToolServices.ExtensionPath, "intel_a", "resources", "VisualStudio");
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.vssettings").OrderBy(f => f).FirstOrDefault() : null;
            if (file == null)
            {
                new MessageService().Show("No settings file found in " + folder, "Import settings");
                return;
            }
            var dte = (DTE)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
            dte.ExecuteCommand("Tools.ImportandExportSettings", "/import:\"" + file + "\"");
        }

        /// <summary>
        /// The tool's path on the tck environment's PATH, or null.
        /// </summary>
        public static string FindTool(string tool)
        {
            var path = CatToolServices.Instance.GetEnvValue("PATH") ?? "";
            return path.Split(Path.PathSeparator).Where(d => d.Length > 0)
                .SelectMany(d => new[] { "", ".exe", ".bat", ".cmd" }.Select(e => Path.Combine(d, tool + e)))
                .FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// The task of a "file(line): error text" line, or null for any other line. A relative
        /// file is taken from the folder the tool ran in.
        /// </summary>
        public static ErrorTask ParseErrorLine(string line, string folder)
        {
            var match = ErrorLine.Match(line);
            if (!match.Success)
                return null;
            var file = match.Groups["file"].Value.Trim();
            return new ErrorTask
            {
                Document = Path.IsPathRooted(file) ? file : Path.Combine(folder, file),
                Line = int.Parse(match.Groups["line"].Value) - 1,
                Text = match.Groups["text"].Value.Trim(),
                ErrorCategory = match.Groups["kind"].Value.Equals("error", StringComparison.OrdinalIgnoreCase) ? TaskErrorCategory.Error : TaskErrorCategory.Warning,
                Category = TaskCategory.BuildCompile
            };
        }

        private static IVsOutputWindowPane OutputPane
        {
            get
            {
                var window = CatToolServices.Instance.ServiceProvider?.GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
                if (window == null)
                    return null;
                if (window.GetPane(ref _paneGuid, out var pane) != 0 || pane == null)
                {
                    window.CreatePane(ref _paneGuid, "Build Tools", 1, 1);
                    window.GetPane(ref _paneGuid, out pane);
                }
                return pane;
            }
        }

        internal static int Run(string tool, string folder, string options)
        {
            options = (options ?? "").Trim();
            var pane = OutputPane;
            pane?.Activate();
            var command = tool + (options.Length > 0 ? " " + options : "") + "  (in " + folder + ")";
            History.Add(command);
            CommandRun?.Invoke(null, EventArgs.Empty);
            pane?.OutputStringThreadSafe("> " + command + Environment.NewLine);
            var path = FindTool(tool);
            if (path == null || !Directory.Exists(folder))
            {
                pane?.OutputStringThreadSafe(path == null ? tool + " is not on the tck environment's PATH." + Environment.NewLine : "Folder not found: " + folder + Environment.NewLine);
                return -1;
            }
            var tasks = new List<ErrorTask>();
            var exitCode = new CommandLineClient().Run(path, options, folder, CatToolServices.Instance.Environment, line =>
            {
                pane?.OutputStringThreadSafe(line + Environment.NewLine);
                var task = ParseErrorLine(line, folder);
                if (task != null)
                    tasks.Add(task);
            });
            var errorList = CatwsViewTools.Instance().ErrorListPvd;
            foreach (var task in tasks)
                errorList.Tasks.Add(task);
            if (tasks.Count > 0)
                errorList.Show();
            pane?.OutputStringThreadSafe(tool + " exited with code " + exitCode + Environment.NewLine);
            return exitCode;
        }
    }

    /// <summary>
    /// The base of the toolbar adaptors that the registry names.
    /// </summary>
    public class CATWSViewToolBarAdaptor
    {
        /// <summary>
        /// Shows the build options; on OK gives their option string and saves the choice.
        /// </summary>
        public static bool GetCompilationOptions(out string options)
        {
            options = "";
            var settings = MkmkOptions.Get();
            using (var dlg = new MkMkOptionDlg(settings))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return false;
                options = dlg.GetFullOptions();
            }
            settings.Save();
            return true;
        }
    }
}
