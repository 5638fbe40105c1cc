using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// Class that will be called by Visual Studio to build the options page
    /// </summary>
    /// <remarks>
    ///  To get it in menu Tools / Options, we have to register it in the registry (the .pkgdef file).
    ///  Given that this assembly is a (visual/vsix) package 
    /// </remarks>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5C15634A-0901-4d9f-B1D3-6485C45D0A3E")]
    public class WsViewOptions : DialogPage
    {
        private WsViewOptionsControl _page;

        // Set the property as hidden since there is no property used
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected override IWin32Window Window
        {
            get
            {
                // Each read creates a new control and replaces _page. OptionsPage links the
                // control back to this page.
                _page = new WsViewOptionsControl(null) { Location = new Point(0, 0), OptionsPage = this };
                return _page;
            }

        }

        /// <summary>
        /// Apply passes to the base only when the control validates. Otherwise ApplyKind.Cancel
        /// keeps the dialog open. Relies on the Window getter having already set _page.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");
            // If bad data, we freeze the roll.
            if (_page.IsValid())
                base.OnApply(e);
            else
                // No exit possible for all pages.
                e.ApplyBehavior = ApplyKind.Cancel;
            return;
        }

        // Replace the default treatment on selection to force
        // the update of the new filter
        // Windows forms : we need OnActivate to do anything
        protected override void OnActivate(System.ComponentModel.CancelEventArgs e)
        {
            base.OnActivate(e);
            // Also needs _page from the Window getter. It runs after the base so the control
            // refreshes on each activation.
            _page.OnActivate();
        }
    }
}
