/*
 * Hosts the help viewer in a float-only Visual Studio tool window. Initialize builds the view
 * model, and the view is created lazily on the first read of Content. Initialize resolves the
 * workspace shell, the workspace service from the shell's current service provider, and the DTE
 * automation object, throwing NotSupportedException if one is missing. It then wires them to newly
 * created message, file-dialog, browser and command-line helpers and reloads the view model.
 * Content binds the view to whatever ViewModel holds at first access, so reading it before
 * Initialize leaves a null DataContext.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using QuavaNex.VisualStudio.Common.Application.Services;
using QuavaNex.VisualStudio.Common.Package.Services;
using QuavaNex.VisualStudio.Common.Infrastructure.CommandLine;
using QuavaNex.VisualStudio.IDE.Application.Shell.Services;
using QuavaNex.VisualStudio.IDE.Application.Shell.ViewModels;
using QuavaNex.VisualStudio.IDE.Business.Shell.Services;
using QuavaNex.VisualStudio.IDE.Package.Shell.Views.HelpViewer;
using System.Windows;

namespace QuavaNex.VisualStudio.CATWSViewPkg.Windows
{
    /// <summary>
    /// Help viewer that hosts <see cref="HelpViewerView"/>.
    /// </summary>
    [Guid("c0d54a1f-53a2-4470-96d1-f9ddb847a5c4")]
    public class HelpViewerToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Created once by Content and reused on every later access.
        /// </summary>
        private HelpViewerView _view;
        /// <summary>
        /// Assigned in Initialize; null before that.
        /// </summary>
        private HelpViewerViewModel _viewModel;

        /// <summary>
        /// Gets or sets help viewer view that shows help documents.
        /// </summary>
        public HelpViewerView View
        {
            get { return this._view; }
            protected set { this._view = value; }
        }

        /// <summary>
        /// Gets or sets view model for help viewer view.
        /// </summary>
        public HelpViewerViewModel ViewModel
        {
            get { return this._viewModel; }
            protected set { this._viewModel = value; }
        }

        /// <summary>
        /// Creats a new instance of <see cref="HelpViewerToolWindow"/>.
        /// </summary>
        public HelpViewerToolWindow()
            : base(null)
        {
            this.Caption = "FENDELOR Help Viewer";
        }

        public override object Content
        {
            get
            {
                // The view is built only once, so assigning ViewModel afterwards does not update
                // the view's DataContext.
                if (this.View == null)
                {
                    HelpViewerView view = new HelpViewerView();
                    view.DataContext = this.ViewModel;
                    this.View = view;
                }
                return this.View;
            }
        }

        /// <summary>
        /// Provides the implementation of the Initialize method that is part of the IVsWindowPane interface
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            IWorkspaceShell workspaceShell = this.GetService(typeof(IWorkspaceShell)) as IWorkspaceShell;
            if (workspaceShell == null)
            {
                throw new NotSupportedException(string.Format("Cannot get service: {0}.", typeof(IWorkspaceShell).ToString()));
            }

            // A direct cast, so a service of the wrong type throws InvalidCastException; the null
            // check below only catches a missing service.
            IWorkspaceService workspaceService = (IWorkspaceService)workspaceShell.CurrentServiceProvider.GetService(typeof(IWorkspaceService));
            if (workspaceService == null)
            {
                throw new NotSupportedException(string.Format("Cannot get service: {0}.", typeof(IWorkspaceService).ToString()));
            }

            // The as cast yields null both when SDTE is unavailable and when it does not implement
            // DTE2, and both cases end in the same exception.
            EnvDTE80.DTE2 vsDTE = this.GetService(typeof(SDTE)) as EnvDTE80.DTE2;
            if (vsDTE == null)
            {
                throw new NotSupportedException(string.Format("Cannot get service: {0}", typeof(EnvDTE80.DTE2).ToString()));
            }

            MessageService messageService = new MessageService();
            FileDialogService fileDialogService = new FileDialogService();
            VsBrowserService browserService = new VsBrowserService(vsDTE);
            CommandLineClient commandLineClient = new CommandLineClient();
            // The options view model shares the message service instance with the main view model.
            HelpViewerOptionViewModel helpViewerOption = new HelpViewerOptionViewModel(fileDialogService, messageService);
            this.ViewModel = new HelpViewerViewModel(workspaceService, helpViewerOption, commandLineClient, messageService, browserService);
            // Called once here, before any view has been created by Content.
            this.ViewModel.Reload();
        }

        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();

            //Change the tool window to a float-only window.
            if (this.Frame == null)
            {
                // Without a frame the float-only mode cannot be set, so window creation fails
                // instead of leaving a dockable window.
                throw new NotSupportedException(VSPackage_nls.CanNotCreateWindow);
            }

            IVsWindowFrame f = (IVsWindowFrame)this.Frame;
            // VSFM_FloatOnly keeps the frame floating, so the user cannot dock it.
            f.SetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, VSFRAMEMODE.VSFM_FloatOnly);
        }
    }
}
