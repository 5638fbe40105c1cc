using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using QuavaNex.VisualStudio.Common.Infrastructure.CommandLine;
using Settings = QuavaNex.VisualStudio.CATSCMBase.Properties.Settings;

namespace QuavaNex.VisualStudio.CATWSInterop
{
    /// <summary>
    /// The service type under which other packages find the tool services.
    /// </summary>
    [Guid("6A0C7A51-3C1F-4B0E-9E8B-2D54A1C3F7B2")]
    public interface SCATToolServices
    {
    }

    /// <summary>
    /// The tck environment and the current workspace, shared by the package's parts.
    /// </summary>
    public class CatToolServices : SCATToolServices
    {
        public static CatToolServices Instance { get; } = new CatToolServices();

        private readonly Dictionary<string, string> _environment = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _previousValues = new Dictionary<string, string>();
        private string _currentWorkspacePath;

        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>True when the runtime view must not be used.</summary>
        public bool DisableRuntime { get; set; }

        /// <summary>The tck environment as the last TckInit printed it.</summary>
        public IDictionary<string, string> Environment => _environment;

        public void Initialize(Package package)
        {
            ServiceProvider = package;
            ((IServiceContainer)package).AddService(typeof(SCATToolServices), this, true);
            if (IsTckInitValid)
                TckInit(GetTckInitPath());
        }

        /// <summary>
        /// The folder the extension is installed in: the part of this assembly's path before
        /// intel_a.
        /// </summary>
        public static string ExtensionPath
        {
            get
            {
                var location = typeof(CatToolServices).Assembly.Location;
                var index = location.IndexOf("intel_a", StringComparison.Ordinal);
                return index < 0 ? Path.GetDirectoryName(location) : location.Substring(0, index);
            }
        }

        private static string EnvFile => Path.Combine(ExtensionPath, "intel_a", "FENDELORRichApps.txt");

        /// <summary>
        /// The user's tck init, or else the release's own one.
        /// </summary>
        public static string GetTckInitPath()
        {
            var path = Settings.Default.tckinit;
            return string.IsNullOrEmpty(path) ? Path.Combine(ExtensionPath, "intel_a", "code", "command", "tck_init") : path;
        }

        public static bool IsTckInitValid => File.Exists(GetTckInitPath());

        /// <summary>
        /// True when the extension's environment file was written after the tck init file, for
        /// example by a new install; false when either is missing.
        /// </summary>
        public static bool IsEnvFileNewerThanTckInit()
        {
            var tckInit = GetTckInitPath();
            return File.Exists(EnvFile) && File.Exists(tckInit) && File.GetLastWriteTimeUtc(EnvFile) > File.GetLastWriteTimeUtc(tckInit);
        }

        /// <summary>
        /// Records the tck init (and its profile, when given) in the environment file. The file
        /// then carries the tck init's time, so it is no longer newer than it.
        /// </summary>
        public static void OverwriteTckInitPath(string path, string profile)
        {
            var lines = File.Exists(EnvFile) ? File.ReadAllLines(EnvFile).ToList() : new List<string>();
            lines.RemoveAll(l => l.StartsWith("TCK_INIT=", StringComparison.Ordinal) || l.StartsWith("TCK_PROFILE=", StringComparison.Ordinal));
            lines.Add("TCK_INIT=" + path);
            if (!string.IsNullOrEmpty(profile))
                lines.Add("TCK_PROFILE=" + profile);
            Directory.CreateDirectory(Path.GetDirectoryName(EnvFile));
            File.WriteAllLines(EnvFile, lines);
            if (File.Exists(path))
                File.SetLastWriteTimeUtc(EnvFile, File.GetLastWriteTimeUtc(path));
        }

        /// <summary>
        /// Runs the tck init and keeps the environment it prints as NAME=VALUE lines. The values
        /// are also set in this process, so the tools started later inherit them.
        /// </summary>
        public void TckInit(string path)
        {
            CleanEnv();
            var lines = new List<string>();
            new CommandLineClient().Run(path, "", Path.GetDirectoryName(path), null, lines.Add);
            foreach (var line in lines)
            {
                var index = line.IndexOf('=');
                if (index <= 0)
                    continue;
                var name = line.Substring(0, index).Trim();
                var value = line.Substring(index + 1).Trim();
                _environment[name] = value;
                if (!_previousValues.ContainsKey(name))
                    _previousValues[name] = System.Environment.GetEnvironmentVariable(name);
                System.Environment.SetEnvironmentVariable(name, value);
            }
        }

        public string GetEnvValue(string name)
        {
            return _environment.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Forgets the tck environment and gives the process back the values it had before.
        /// </summary>
        public void CleanEnv()
        {
            foreach (var pair in _previousValues)
                System.Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            _previousValues.Clear();
            _environment.Clear();
        }

        private static DTE Dte => Instance.ServiceProvider?.GetService(typeof(DTE)) as DTE;

        /// <summary>
        /// The workspace opened or created with the workspace commands; before that, the
        /// workspace of the open solution (its folder before ToolsData); "" with none.
        /// </summary>
        public string CurrentWorkspacePath
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentWorkspacePath))
                    return _currentWorkspacePath;
                var solution = Dte?.Solution?.FullName;
                if (string.IsNullOrEmpty(solution))
                    return "";
                var index = solution.LastIndexOf("ToolsData", StringComparison.OrdinalIgnoreCase);
                return index < 0 ? Path.GetDirectoryName(solution) : solution.Substring(0, index).TrimEnd('\\', '/');
            }
            set { _currentWorkspacePath = value; }
        }

        /// <summary>
        /// The Visual Studio version that names the ToolsData folders.
        /// </summary>
        public static string VisualVersion => Dte?.Version ?? "";
    }

    public class CatEventArgs : EventArgs
    {
        public CatEventArgs(string workspace, string item, string cmdId, string param)
        {
            Workspace = workspace;
            Item = item;
            CmdId = cmdId;
            Param = param;
        }

        public string Workspace { get; }
        public string Item { get; }
        public string CmdId { get; }
        public string Param { get; }
    }

    public delegate void CatEventHandler(object sender, CatEventArgs args);

    /// <summary>
    /// Hands the package's requests on to the parts that handle them.
    /// </summary>
    public class CatEventManager
    {
        private static readonly CatEventManager _instance = new CatEventManager();

        public static CatEventManager Instance()
        {
            return _instance;
        }

        public event CatEventHandler CmdRequested;

        public void SendRequestEvent(CatEventArgs args)
        {
            CmdRequested?.Invoke(this, args);
        }
    }

    public static class CATCommands
    {
        public const string PROD_SET_LAYOUT = "PROD_SET_LAYOUT";
        public const string WS_REFRESH = "WS_REFRESH";
        public const string WND_EXPLORE = "WND_EXPLORE";
        public const string WND_RUNTIME = "WND_RUNTIME";
        public const string WND_BUILDTIME = "WND_BUILDTIME";
        public const string SHOW_TASKS = "SHOW_TASKS";
        public const string CATIA_WND_STRUCT = "CATIA_WND_STRUCT";
        public const string CATIA_WND_RESOURCES = "CATIA_WND_RESOURCES";
        public const string CATIA_DRILLING = "CATIA_DRILLING";
    }
}
