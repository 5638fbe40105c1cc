// STAND-IN: the client of the toolkit's licence server, which cannot be had here. It answers
// every request with a refusal, as a licence server that does not grant the feature would.
namespace LicenseServerClient
{
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the licence server for a feature. This stand-in always refuses.
        /// </summary>
        public static bool RequestFeature(string feature)
        {
            return false;
        }
    }
}
