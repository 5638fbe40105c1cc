using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
    /// <summary>
    /// The Windows Forms window of the options page; it hosts the WPF WSViewOptionControl.
    /// </summary>
    public class WsViewOptionsControl : UserControl
    {
        private readonly WSViewOptionControl _content = new WSViewOptionControl();

        public WsViewOptionsControl(WsViewOptions optionsPage)
        {
            OptionsPage = optionsPage;
            Size = new System.Drawing.Size(400, 330);
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _content });
        }

        public WsViewOptions OptionsPage { get; set; }

        public bool IsValid()
        {
            return _content.IsValid();
        }

        public void OnActivate()
        {
            _content.OnActivate();
        }
    }
}
