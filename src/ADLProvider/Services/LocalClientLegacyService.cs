/*
 * Declares a local IWsDataService implementation that defines nothing but an empty parameterless
 * constructor.
 */
using QuavaNex.VisualStudio.IDE.Infrastructure.Local.Services;

namespace QuavaNex.VisualStudio.ADLProvider.Services
{
    public class LocalClientLegacyService : QuavaNex.VisualStudio.IDE.Infrastructure.Local.Services.IWsDataService
    {
        public LocalClientLegacyService()
        {
        }
    }
}
