// STAND-IN for Visual Studio's own Microsoft.VisualStudio.Shell.15.0, which needs WPF and a running
// Visual Studio. Visual Studio supplies that assembly at run time; here stubs/VsHost does, with
// only the types and members that this program uses, and the SDK's signatures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// A package: its own service container, falling back to the site, and its tool windows.
    /// </summary>
    public abstract class Package : IVsPackage, IServiceProvider, IServiceContainer, IDisposable
    {
        private readonly ServiceContainer _services = new ServiceContainer();
        private readonly Dictionary<Type, ToolWindowPane> _toolWindows = new Dictionary<Type, ToolWindowPane>();
        private ServiceProvider _site;

        protected Package()
        {
            _services.AddService(typeof(IMenuCommandService), (c, t) => new OleMenuCommandService(this));
        }

        public static object GetGlobalService(Type serviceType)
        {
            return ServiceProvider.GlobalProvider?.GetService(serviceType);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            return _services.GetService(serviceType) ?? _site?.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        /// <summary>
        /// Creates the pane on first request, initialises it and has the shell frame it.
        /// </summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            if (_toolWindows.TryGetValue(toolWindowType, out var pane) || !create)
                return pane;
            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            pane.Site(this);
            var shell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid clsid = Guid.Empty, slot = toolWindowType.GUID, activate = Guid.Empty;
            shell.CreateToolWindow(0, (uint)id, pane, ref clsid, ref slot, ref activate, null, pane.Caption, null, out var frame);
            pane.Frame = frame;
            _toolWindows[toolWindowType] = pane;
            pane.OnToolWindowCreated();
            return pane;
        }

        protected virtual void Dispose(bool disposing)
        {
            foreach (var pane in _toolWindows.Values)
                pane.Dispose();
            _toolWindows.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        int IVsPackage.SetSite(IOleServiceProvider psp)
        {
            if (psp == null)
                return 0;
            _site = new ServiceProvider(psp);
            ServiceProvider.CreateFromSetSite(psp);
            Initialize();
            return 0;
        }

        int IVsPackage.Close()
        {
            Dispose(true);
            return 0;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return 0;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return -2147467263;
        }

        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            return -2147467263;
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            return 0;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return -2147467263;
        }

        /// <summary>A promoted service is also given to the site, so other packages find it.</summary>
        void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote)
        {
            _services.AddService(serviceType, serviceInstance);
            if (promote)
                (_site?.GetService(typeof(IServiceContainer)) as IServiceContainer)?.AddService(serviceType, serviceInstance);
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance)
        {
            ((IServiceContainer)this).AddService(serviceType, serviceInstance, false);
        }

        /// <summary>
        /// The promote flag is ignored for callbacks in this stub, so such services stay local,
        /// unlike Visual Studio's Package, which can proffer them to the shell.
        /// </summary>
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            _services.AddService(serviceType, callback);
        }

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            _services.AddService(serviceType, callback);
        }

        void IServiceContainer.RemoveService(Type serviceType, bool promote)
        {
            _services.RemoveService(serviceType);
        }

        void IServiceContainer.RemoveService(Type serviceType)
        {
            _services.RemoveService(serviceType);
        }
    }

    public abstract class WindowPane : IServiceProvider, IDisposable
    {
        private IServiceProvider _provider;

        protected WindowPane()
        {
        }

        protected WindowPane(IServiceProvider provider)
        {
            _provider = provider;
        }

        public virtual IWin32Window Window => null;

        public virtual object Content { get; set; }

        internal void Site(IServiceProvider provider)
        {
            _provider = _provider ?? provider;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            return _provider?.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            (Window as IDisposable)?.Dispose();
        }
    }

    public class ToolWindowPane : WindowPane
    {
        public ToolWindowPane()
        {
        }

        protected ToolWindowPane(IServiceProvider provider) : base(provider)
        {
        }

        public string Caption { get; set; }
        public object Frame { get; set; }
        public int BitmapResourceID { get; set; }
        public int BitmapIndex { get; set; }

        public virtual void OnToolWindowCreated()
        {
        }
    }

    public class DialogPage : Component, IWin32Window
    {
        public enum ApplyKind
        {
            Apply,
            Cancel,
            CancelNoNavigate
        }

        protected class PageApplyEventArgs : EventArgs
        {
            public ApplyKind ApplyBehavior { get; set; }
        }

        protected virtual IWin32Window Window => null;

        IntPtr IWin32Window.Handle => Window?.Handle ?? IntPtr.Zero;

        protected virtual void OnApply(PageApplyEventArgs e)
        {
        }

        protected virtual void OnActivate(CancelEventArgs e)
        {
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }

    public class SelectionContainer : ISelectionContainer
    {
        public ICollection SelectedObjects { get; set; } = new object[0];

        /// <summary>
        /// This stub ignores dwFlags and always counts SelectedObjects, whereas the SDK's
        /// SelectionContainer counts SelectableObjects when all objects are requested.
        /// </summary>
        public int CountObjects(uint dwFlags, out uint pc)
        {
            pc = (uint)SelectedObjects.Count;
            return 0;
        }

        public int GetObjects(uint dwFlags, uint cObjects, object[] apUnkObjects)
        {
            var i = 0;
            foreach (var item in SelectedObjects)
                if (i < cObjects)
                    apUnkObjects[i++] = item;
            return 0;
        }

        public int SelectObjects(uint cSelect, object[] apUnkSelect, uint dwFlags)
        {
            SelectedObjects = apUnkSelect;
            return 0;
        }
    }

    public enum TaskCategory
    {
        All = 0,
        Misc = 1,
        Comments = 2,
        CodeSense = 3,
        BuildCompile = 4,
        User = 5
    }

    public enum TaskErrorCategory
    {
        Error = 0,
        Warning = 1,
        Message = 2
    }

    public class TaskListItem
    {
        public TaskCategory Category { get; set; }
        public string Document { get; set; } = "";
        public int Line { get; set; }
        public string Text { get; set; } = "";
    }

    public class ErrorTask : TaskListItem
    {
        public TaskErrorCategory ErrorCategory { get; set; }
    }

    /// <summary>
    /// A task provider registers itself with the shell's task list, which shows its tasks.
    /// </summary>
    public class TaskProvider : IDisposable
    {
        public TaskProvider(IServiceProvider provider)
        {
            Tasks = new TaskCollection(this);
            (provider?.GetService(typeof(SVsTaskList)) as IList)?.Add(this);
        }

        public string ProviderName { get; set; }
        public TaskCollection Tasks { get; }

        /// <summary>
        /// Show does nothing in this stub, while the SDK's brings the task list forward.
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// This Dispose leaves the provider registered; the SDK's unregisters it from the task
        /// list.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public sealed class TaskCollection : IEnumerable
        {
            private readonly List<TaskListItem> _items = new List<TaskListItem>();

            public TaskCollection(TaskProvider owner)
            {
            }

            public int Count => _items.Count;

            public int Add(TaskListItem task)
            {
                _items.Add(task);
                return _items.Count - 1;
            }

            public void Clear()
            {
                _items.Clear();
            }

            public IEnumerator GetEnumerator()
            {
                return _items.GetEnumerator();
            }
        }
    }

    public class ErrorListProvider : TaskProvider
    {
        public ErrorListProvider(IServiceProvider provider) : base(provider)
        {
        }
    }

    public sealed class PackageRegistrationAttribute : RegistrationAttribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    /// <summary>
    /// The registration attributes here discard their arguments, whereas the SDK's keep them to
    /// write the package's registry entries.
    /// </summary>
    public sealed class ProvideAutoLoadAttribute : RegistrationAttribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    public sealed class ProvideToolWindowAttribute : RegistrationAttribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
        }
    }

    public sealed class ProvideServiceAttribute : RegistrationAttribute
    {
        public ProvideServiceAttribute(object serviceType)
        {
        }
    }

    public sealed class ProvideMenuResourceAttribute : RegistrationAttribute
    {
        public ProvideMenuResourceAttribute(string resourceId, int version)
        {
        }
    }

    public sealed class ProvideLoadKeyAttribute : RegistrationAttribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
        {
        }
    }

    public sealed class ProvideOptionPageAttribute : RegistrationAttribute
    {
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
        }
    }

    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root)
        {
        }
    }
}

namespace Microsoft.VisualStudio.Settings
{
    public enum SettingsScope
    {
        Configuration = 1,
        UserSettings = 2
    }

    public abstract class SettingsManager
    {
        public abstract SettingsStore GetReadOnlySettingsStore(SettingsScope scope);
    }

    public abstract class SettingsStore
    {
        public abstract string GetString(string collectionPath, string propertyName);
    }
}

namespace Microsoft.VisualStudio.Shell.Settings
{
    using Microsoft.VisualStudio.Settings;

    /// <summary>
    /// Reads the shell's settings stores (SVsSettingsManager).
    /// </summary>
    public sealed class ShellSettingsManager : SettingsManager
    {
        private readonly IVsSettingsManager _manager;

        public ShellSettingsManager(IServiceProvider serviceProvider)
        {
            _manager = (IVsSettingsManager)serviceProvider.GetService(typeof(SVsSettingsManager));
        }

        public override SettingsStore GetReadOnlySettingsStore(SettingsScope scope)
        {
            ErrorHandler.ThrowOnFailure(_manager.GetReadOnlySettingsStore((uint)scope, out var store));
            return new ShellSettingsStore(store);
        }

        private sealed class ShellSettingsStore : SettingsStore
        {
            private readonly IVsSettingsStore _store;

            public ShellSettingsStore(IVsSettingsStore store)
            {
                _store = store;
            }

            public override string GetString(string collectionPath, string propertyName)
            {
                ErrorHandler.ThrowOnFailure(_store.GetString(collectionPath, propertyName, out var value));
                return value;
            }
        }
    }
}
