/*
 * Builds the help viewer's search bar and result list in code, bound by name to the SearchText and
 * Results of whatever DataContext the control is given. The object browser window creates its own
 * view model when it is constructed and shows that model's class list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuavaNex.VisualStudio.IDE.Application.Shell.ViewModels;
using QuavaNex.VisualStudio.IDE.Business.Shell.Services;

namespace QuavaNex.VisualStudio.IDE.Package.Shell.Views.HelpViewer
{
    /// <summary>
    /// Search box, search button and result list, bound to a HelpViewerViewModel.
    /// </summary>
    public class HelpViewerView : UserControl
    {
        public HelpViewerView()
        {
            var box = new TextBox { MinWidth = 200 };
            // With this trigger every keystroke updates SearchText, rather than only when the box
            // loses focus.
            box.SetBinding(TextBox.TextProperty, new Binding("SearchText") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var button = new Button { Content = "Search", Margin = new Thickness(5, 0, 0, 0) };
            // If the DataContext is not a HelpViewerViewModel, a click does nothing.
            button.Click += (s, e) => (DataContext as HelpViewerViewModel)?.Search();
            var bar = new DockPanel { Margin = new Thickness(5) };
            // In a DockPanel the last child fills the remaining space, so the button, docked
            // right, is added before the box.
            DockPanel.SetDock(button, Dock.Right);
            bar.Children.Add(button);
            bar.Children.Add(box);
            var results = new ListBox();
            results.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Results"));
            var panel = new DockPanel();
            // The bar sits on top, and the list, added last, fills the rest.
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(results);
            Content = panel;
        }
    }
}

namespace QuavaNex.VisualStudio.IDE.Package.Shell.Views.ObjectBrowser
{
    /// <summary>
    /// Lists the classes of the current workspace.
    /// </summary>
    public class ObjectBrowser : Window
    {
        public ObjectBrowser(IWorkspaceService workspaceService)
        {
            Title = "Object Browser";
            Width = 400;
            Height = 500;
            // The class list is computed once, here; reopening the window is the only way to see
            // another workspace's classes.
            Content = new ListBox { ItemsSource = new ObjectBrowserViewModel(workspaceService).Classes };
        }
    }
}
