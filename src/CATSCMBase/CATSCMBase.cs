using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LicenseServerClient;

namespace QuavaNex.VisualStudio.CATSCMBase
{
    /// <summary>Whether the build runs MkRtv with the tck environment.</summary>
    public enum CatSCM_Mkrtv_Mode : uint
    {
        CSCM_Mkrtv_NoEnvironment = 0,
        CSCM_Mkrtv_Environment = 1
    }

    /// <summary>Whether the web preview runs with the tck environment.</summary>
    public enum CatSCM_Mweb_Mode : uint
    {
        CSCM_Mweb_NoEnvironment = 0,
        CSCM_Mweb_Environment = 1
    }

    public static class CatLicenseManager
    {
        /// <summary>
        /// True only when the licence server grants the internal edition.
        /// </summary>
        public static bool IsInternal()
        {
            return LicenseServer.RequestFeature("INTERNAL");
        }
    }

    public static class CatLogManager
    {
        /// <summary>
        /// Reports an error. No mail server is known, so the report goes to Trace and to
        /// CATWSViewPkg_reports.txt in the user's temp folder.
        /// </summary>
        public static void SendMail(Exception exception, object context)
        {
            var report = string.Format("ERROR REPORT {0:u}\n{1}: {2}\n{3}\nContext: {4}\n",
                DateTime.Now, exception?.GetType().FullName, exception?.Message, exception?.StackTrace, context);
            Trace.WriteLine(report);
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "CATWSViewPkg_reports.txt"), report);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The workspaces recently opened outside source control, most recent first.
    /// </summary>
    public class WsMRU
    {
        private static WsMRU _instance;
        public static WsMRU Instance => _instance ?? (_instance = new WsMRU());

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuavaNex", "WsMRU.txt");

        public List<string> NonScmWsRU { get; }

        private WsMRU()
        {
            NonScmWsRU = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, NonScmWsRU);
        }
    }
}
