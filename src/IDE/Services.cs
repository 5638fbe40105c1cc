using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using QuavaNex.VisualStudio.Common.Foundation.Services;
using QuavaNex.VisualStudio.IDE.Business.Local.Model;
using QuavaNex.VisualStudio.IDE.Infrastructure.Local.Services;

namespace QuavaNex.VisualStudio.IDE.Package
{
    /// <summary>
    /// The IDE package; its GUID keys the workspace shell's service provider.
    /// </summary>
    [Guid("8D1E3F62-5B7A-4C0D-A2E9-3F6B1C4D7E80")]
    public sealed class IDEPackage
    {
    }
}

namespace QuavaNex.VisualStudio.IDE.Business.Local.Model
{
    public class Workspace
    {
        public Workspace(string path)
        {
            Path = path;
        }

        /// <summary>The workspace's root folder.</summary>
        public string Path { get; }
    }
}

namespace QuavaNex.VisualStudio.IDE.Infrastructure.Local.Services
{
    /// <summary>
    /// A source of workspace data; the legacy local client adds nothing to it.
    /// </summary>
    public interface IWsDataService
    {
    }
}

namespace QuavaNex.VisualStudio.IDE.Business.Local.Services
{
    public interface IWorkspaceService
    {
        void SetWorkspace(Workspace workspace);
        void SetBuildTimeArchitecture(string architecture);
        void SetRunTimeArchitecture(string architecture);
    }
}

namespace QuavaNex.VisualStudio.IDE.Business.Shell.Services
{
    /// <summary>
    /// What the help viewer and the object browser read of the current workspace.
    /// </summary>
    public interface IWorkspaceService
    {
        Workspace CurrentWorkspace { get; }
        string RunTimeArchitecture { get; }

        /// <summary>The headers of the workspace's interface folders.</summary>
        IEnumerable<string> GetInterfaceHeaders();
    }
}

namespace QuavaNex.VisualStudio.IDE.Application.Local.Services
{
    public interface IChoiceItem
    {
        string Title { get; }
        string Description { get; }
        string ImageName { get; }
    }

    public interface IExplorerUIService : IChoiceItem
    {
        object ExplorerView { get; set; }
        OpenWorkspaceDialogResult ShowOpenWorkspaceDialog();
    }

    public interface IWorkspaceUIService
    {
        void SetWorkspace(Workspace workspace);
        void SetBuildTime(string architecture);
        void SetRunTime(string architecture);
    }

    public class OpenWorkspaceDialogResult
    {
        public Workspace Workspace { get; set; }
    }

    /// <summary>
    /// Holds the current workspace and its architectures, for the local and the shell side.
    /// </summary>
    public class WorkspaceService : Business.Local.Services.IWorkspaceService, Business.Shell.Services.IWorkspaceService
    {
        private readonly FileService _fileService;
        private readonly IWsDataService _wsDataService;

        public WorkspaceService(FileService fileService, IWsDataService wsDataService)
        {
            _fileService = fileService ?? throw new ArgumentNullException("fileService");
            _wsDataService = wsDataService ?? throw new ArgumentNullException("wsDataService");
        }

        public Workspace CurrentWorkspace { get; private set; }
        public string BuildTimeArchitecture { get; private set; }
        public string RunTimeArchitecture { get; private set; }

        public void SetWorkspace(Workspace workspace)
        {
            CurrentWorkspace = workspace;
        }

        public void SetBuildTimeArchitecture(string architecture)
        {
            BuildTimeArchitecture = architecture;
        }

        public void SetRunTimeArchitecture(string architecture)
        {
            RunTimeArchitecture = architecture;
        }

        /// <summary>
        /// The .h files of every *Interfaces folder of the workspace's frameworks and modules.
        /// </summary>
        public IEnumerable<string> GetInterfaceHeaders()
        {
            if (CurrentWorkspace == null)
                return Enumerable.Empty<string>();
            var frameworks = _fileService.GetDirectories(CurrentWorkspace.Path).ToList();
            return frameworks.Concat(frameworks.SelectMany(_fileService.GetDirectories))
                .SelectMany(_fileService.GetDirectories)
                .Where(d => Path.GetFileName(d).EndsWith("Interfaces", StringComparison.Ordinal))
                .SelectMany(d => _fileService.GetFiles(d, "*.h"));
        }
    }
}

namespace QuavaNex.VisualStudio.IDE.Application.Shell.Services
{
    public interface IWorkspaceUIService
    {
        void ShowHelpViewer();
        void ShowObjectBrowser();
    }

    public interface IWorkspaceShell
    {
        /// <summary>The provider added last.</summary>
        IServiceProvider CurrentServiceProvider { get; }
        void AddServiceProvider(string key, IServiceProvider provider);
        void LoadPackageExtensions();
    }
}

namespace QuavaNex.VisualStudio.IDE.Package.Shell.Services
{
    /// <summary>
    /// Keeps the service providers of the packages that extend the workspace, keyed by their
    /// package GUID.
    /// </summary>
    public class WorkspaceShell : Application.Shell.Services.IWorkspaceShell
    {
        private readonly IVsShell _shell;
        private readonly List<KeyValuePair<string, IServiceProvider>> _providers = new List<KeyValuePair<string, IServiceProvider>>();

        public WorkspaceShell(DTE dte, IVsShell shell)
        {
            if (dte == null)
                throw new ArgumentNullException("dte");
            _shell = shell ?? throw new ArgumentNullException("shell");
        }

        public IServiceProvider CurrentServiceProvider => _providers.Count == 0 ? null : _providers[_providers.Count - 1].Value;

        public void AddServiceProvider(string key, IServiceProvider provider)
        {
            _providers.RemoveAll(p => p.Key == key);
            _providers.Add(new KeyValuePair<string, IServiceProvider>(key, provider));
        }

        /// <summary>
        /// Asks the shell to load each package that keys a provider and is not loaded yet.
        /// </summary>
        public void LoadPackageExtensions()
        {
            foreach (var key in _providers.Select(p => p.Key).ToList())
            {
                if (!Guid.TryParse(key, out var guid))
                    continue;
                if (_shell.IsPackageLoaded(ref guid, out var package) != 0 || package == null)
                    _shell.LoadPackage(ref guid, out package);
            }
        }
    }
}
