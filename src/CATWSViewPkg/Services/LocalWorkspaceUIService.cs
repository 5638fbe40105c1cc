/*
 * Serves the local and shell workspace UI contracts for a standalone workspace by passing
 * workspace and architecture settings straight to an injected local workspace service. The message
 * and workspace services are both required at construction and kept for the instance's lifetime.
 * The explorer title is fixed, while the description and image name are empty strings. The object
 * browser is built over the same workspace service, cast to the shell interface, so that one
 * instance must implement both interfaces.
 */
using System;
using QuavaNex.VisualStudio.Common.Application.Services;
using QuavaNex.VisualStudio.IDE.Application.Local.Services;
using QuavaNex.VisualStudio.IDE.Application.Shell.Services;
using QuavaNex.VisualStudio.IDE.Business.Local.Model;
using QuavaNex.VisualStudio.IDE.Business.Local.Services;
using QuavaNex.VisualStudio.IDE.Business.Shell.Services;
using QuavaNex.VisualStudio.IDE.Package.Shell.Views.ObjectBrowser;

namespace QuavaNex.VisualStudio.CATWSViewPkg.Services
{
    public class LocalWorkspaceUIService : QuavaNex.VisualStudio.IDE.Application.Local.Services.IWorkspaceUIService, QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService, IExplorerUIService, IChoiceItem
    {
        private readonly IMessageService _messageService;
        private readonly QuavaNex.VisualStudio.IDE.Business.Local.Services.IWorkspaceService _workspaceService;
        /// <summary>
        /// Only stored and returned through ExplorerView; it stays null until a caller assigns it.
        /// </summary>
        private object _explorerView = null;

        public IMessageService MessageService
        {
            get { return this._messageService; }
        }

        public QuavaNex.VisualStudio.IDE.Business.Local.Services.IWorkspaceService WorkspaceService
        {
            get { return this._workspaceService; }
        }

        /// <summary>
        /// Checks messageService before workspaceService, so when both are null the exception names
        /// messageService.
        /// </summary>
        public LocalWorkspaceUIService(IMessageService messageService, QuavaNex.VisualStudio.IDE.Business.Local.Services.IWorkspaceService workspaceService)
        {
            if (messageService == null)
                throw new ArgumentNullException("messageService");
            if (workspaceService == null)
                throw new ArgumentNullException("workspaceService");

            this._messageService = messageService;
            this._workspaceService = workspaceService;
        }

        /// <summary>
        /// Each setter forwards to WorkspaceService and keeps no copy here, so the workspace
        /// service remains the only holder of these settings.
        /// </summary>
        public void SetWorkspace(Workspace workspace)
        {
            this.WorkspaceService.SetWorkspace(workspace);
        }

        public void SetBuildTime(string architecture)
        {
            this.WorkspaceService.SetBuildTimeArchitecture(architecture);
        }

        public void SetRunTime(string architecture)
        {
            this.WorkspaceService.SetRunTimeArchitecture(architecture);
        }

        #region IExplorerUIService Members

        public string Title
        {
            get { return "Standalone MKMK Workspace"; }
        }

        public string Description
        {
            get { return String.Empty; }
        }

        public string ImageName
        {
            get { return String.Empty; }
        }

        #endregion

        #region IToolsUIService Members

        /// <summary>
        /// Does nothing, so a request for the help viewer through this service has no visible
        /// effect.
        /// </summary>
        public void ShowHelpViewer()
        {
        }

        #endregion

        #region IObjectBrowerService Members

         public void ShowObjectBrowser()
         {
            // The cast throws InvalidCastException unless the local workspace service object also
            // implements the shell IWorkspaceService.
            ObjectBrowser objBrowser = new ObjectBrowser((QuavaNex.VisualStudio.IDE.Business.Shell.Services.IWorkspaceService)WorkspaceService);
            objBrowser.Show();             
         }

        #endregion

        public object ExplorerView
        {
            get
            {
                return _explorerView;
            }
            set
            {
                _explorerView = value;
            }
        }

        /// <summary>
        /// A dialog-based open is not offered for the standalone workspace, and every call throws
        /// NotSupportedException.
        /// </summary>
        public OpenWorkspaceDialogResult ShowOpenWorkspaceDialog()
        {
            throw new NotSupportedException();
        }
    }
}
