/*
 * Two WPF pieces for the workspace dialogs: a window where the user ticks recent workspaces to
 * remove, and a text box that proposes existing file system paths under the folder being typed.
 * The window only reports the ticked entries, and removing them is left to its caller. The text
 * box rebuilds its suggestion popup on each text change and puts a chosen suggestion back into the
 * text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuavaNex.VisualStudio.CATWSDialog
{
    /// <summary>
    /// Lists the recent workspaces with check boxes; ObjectToRemove holds the checked ones.
    /// </summary>
    public class XamlCleanMRUListDlg : Window
    {
        private readonly List<CheckBox> _boxes;

        public XamlCleanMRUListDlg(IEnumerable<string> list)
        {
            Title = "Reset MRU list";
            SizeToContent = SizeToContent.WidthAndHeight;
            // Each box keeps its path in Tag, so the result does not depend on how Content is
            // displayed.
            _boxes = list.Select(w => new CheckBox { Content = w, Tag = w, Margin = new Thickness(2) }).ToList();
            var panel = new StackPanel { Margin = new Thickness(10) };
            _boxes.ForEach(b => panel.Children.Add(b));
            var ok = new Button { Content = "Remove", IsDefault = true, Margin = new Thickness(0, 10, 0, 0) };
            // For a window shown with ShowDialog, setting DialogResult to true closes it; closing
            // it any other way leaves the result false.
            ok.Click += (s, e) => DialogResult = true;
            panel.Children.Add(ok);
            Content = panel;
        }

        /// <summary>
        /// Computed afresh on each read from the boxes; IsChecked is nullable, so only a definite
        /// tick counts.
        /// </summary>
        public IList<string> ObjectToRemove => _boxes.Where(b => b.IsChecked == true).Select(b => (string)b.Tag).ToList();
    }
}

namespace QuavaNex.VisualStudio.CATWSDialog.SharedComponents
{
    /// <summary>
    /// A text box that suggests the existing paths that start with what the user types.
    /// </summary>
    public class AutoCompleteTextBox : UserControl
    {
        private readonly TextBox _box = new TextBox();
        private readonly ListBox _suggestions = new ListBox { MaxHeight = 150 };
        private readonly Popup _popup;

        public AutoCompleteTextBox()
        {
            // StaysOpen false lets a click outside the popup close it.
            _popup = new Popup { Child = _suggestions, PlacementTarget = _box, StaysOpen = false };
            var panel = new StackPanel();
            panel.Children.Add(_box);
            panel.Children.Add(_popup);
            Content = panel;
            _box.TextChanged += (s, e) => Suggest();
            _suggestions.MouseDoubleClick += (s, e) => Choose();
            _suggestions.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                    Choose();
            };
        }

        public string TextValue
        {
            get => _box.Text;
            set => _box.Text = value ?? "";
        }

        private void Choose()
        {
            if (_suggestions.SelectedItem is string path)
                TextValue = path;
            _popup.IsOpen = false;
            _box.Focus();
        }

        private void Suggest()
        {
            var text = TextValue;
            var folder = text.Length == 0 ? null : Path.GetDirectoryName(text);
            // Keyboard focus is required so that text set from code, such as by Choose while the
            // list holds focus, does not reopen the popup.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder) || !_box.IsKeyboardFocused)
            {
                _popup.IsOpen = false;
                return;
            }
            // Example: "C:\src\Ca" lists the entries of C:\src whose full path starts with it,
            // ignoring case, skips an exact match and keeps at most 20; an empty list leaves the
            // popup closed.
            _suggestions.ItemsSource = Directory.GetFileSystemEntries(folder)
                .Where(p => p.StartsWith(text, System.StringComparison.OrdinalIgnoreCase) && p != text).Take(20).ToList();
            _popup.IsOpen = _suggestions.Items.Count > 0;
        }
    }
}
