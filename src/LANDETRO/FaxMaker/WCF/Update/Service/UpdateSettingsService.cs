using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using LANDETRO.FaxMaker.WCF.Update.ServiceObjects;

namespace LANDETRO.FaxMaker.WCF.Update.Service
{
    /// <summary>
    /// Checks the update server (the "UpdateServer" app setting) for a version above the installed one and
    /// installs it with Windows Installer.
    /// </summary>
    public class UpdateSettingsService
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public bool CheckForUpdates()
        {
            return GetNewerVersion() != null;
        }

        public UpdateInstallationResult InstallAvailableUpdates()
        {
            string version = GetNewerVersion();
            if (version == null)
                return UpdateInstallationResult.NothingToInstall;

            string package = Path.Combine(Path.GetTempPath(), version + ".msi");
            File.WriteAllBytes(package, _httpClient.GetByteArrayAsync(GetServerAddress() + version + ".msi").GetAwaiter().GetResult());

            using (var msiexec = Process.Start("msiexec", String.Format("/i \"{0}\" /qn", package)))
            {
                msiexec.WaitForExit();

                return msiexec.ExitCode == 0 ? UpdateInstallationResult.Succeeded : UpdateInstallationResult.Failed;
            }
        }

        /// <summary>
        /// The newest version on the update server when it is above the installed one; otherwise null.
        /// </summary>
        private static string GetNewerVersion()
        {
            string latest = _httpClient.GetStringAsync(GetServerAddress() + "latest").GetAwaiter().GetResult().Trim();

            return new Version(latest) > new Version(VersionInfo.FileVersion) ? latest : null;
        }

        private static string GetServerAddress()
        {
            return ConfigurationManager.AppSettings["UpdateServer"];
        }
    }
}
