// STAND-IN for Visual Studio's own Microsoft.VisualStudio.Shell.Framework, which needs WPF and a
// running Visual Studio. Visual Studio supplies that assembly at run time; here stubs/VsHost does,
// with only the types and members that this program uses, and the SDK's signatures.
using System;
using System.Runtime.InteropServices;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio
{
    public sealed class ErrorHandler
    {
        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
            return hr;
        }
    }
}

namespace Microsoft.VisualStudio.Shell
{
    public abstract class RegistrationAttribute : Attribute
    {
    }

    /// <summary>
    /// Wraps the host's service provider. A provider that is also a managed IServiceProvider is
    /// asked directly.
    /// </summary>
    public sealed class ServiceProvider : IServiceProvider
    {
        private readonly IOleServiceProvider _provider;

        public ServiceProvider(IOleServiceProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException("provider");
        }

        /// <summary>The provider of the first package sited.</summary>
        public static ServiceProvider GlobalProvider { get; private set; }

        public static void CreateFromSetSite(IOleServiceProvider provider)
        {
            if (GlobalProvider == null)
                GlobalProvider = new ServiceProvider(provider);
        }

        public object GetService(Type serviceType)
        {
            if (_provider is IServiceProvider managed)
                return managed.GetService(serviceType);
            var service = serviceType.GUID;
            var iid = new Guid("00000000-0000-0000-C000-000000000046");
            if (_provider.QueryService(ref service, ref iid, out var pointer) != 0 || pointer == IntPtr.Zero)
                return null;
            try
            {
                return Marshal.GetObjectForIUnknown(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }
    }
}
