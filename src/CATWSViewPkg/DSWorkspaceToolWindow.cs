using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// Implements the workspace tool window, which encapsulates the WSExplorerPane control.
    /// </summary>
    [Guid("493e3ba6-d851-46e6-90b9-b748f8674f8f")]
    public class DSWorkspaceToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        /// <summary>
        /// Stays null until Initialize runs, so Window returns null before then.
        /// </summary>
        private IWin32Window _control;

        /// <summary>
        /// Default constructor. Sets the properties of the toolwindow: BMP, image index, caption
        /// </summary>
        public DSWorkspaceToolWindow()
        {
            // Set the window title reading it from the resources.
            BitmapResourceID = 301;
            // BitmapIndex picks an image within the bitmap resource named by BitmapResourceID.
            BitmapIndex = 1;
            Caption = VSPackage_nls.DSWorkspaceExplorer;
        }

        /// <summary>
        /// IVsWindowPane implementation. Creates the window.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            QuavaNex.VisualStudio.CATWSViewBase.WSExplorerPane explorerPane = new QuavaNex.VisualStudio.CATWSViewBase.WSExplorerPane();
            // The adaptors are added before the pane is stored, so Window never returns a pane
            // without them.
            explorerPane.AddAdaptors(DSWorkspaceView.Adaptors);
            _control = explorerPane;
        }

        /// <summary>
        /// Implement IVsWindowPane.Window by returning the encapsulated IWin32Window (the WSExplorerPane control)
        /// </summary>
        public override IWin32Window Window
        {
            get { return _control; }
        }

        /// <summary>
        /// We have to hook the Selection Track asap, so that we get all selections.
        /// </summary>
        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();
            // The null check covers the case where Initialize has not set _control; when set, it
            // is always a WSExplorerPane, so the cast holds.
            if (_control != null)
                ((QuavaNex.VisualStudio.CATWSViewBase.WSExplorerPane)_control).TrackSelection = (Microsoft.VisualStudio.Shell.Interop.ITrackSelection)GetService(typeof(Microsoft.VisualStudio.Shell.Interop.STrackSelection));
        }
    }
}
