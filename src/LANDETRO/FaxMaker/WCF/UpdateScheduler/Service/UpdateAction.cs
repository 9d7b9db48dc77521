/*
 * Scheduled action that installs available updates through UpdateSettingsService.
 */
using LANDETRO.FaxMaker.WCF.Update.Service;
using LANDETRO.FaxMaker.WCF.Update.ServiceObjects;
using SchedulingFramework.Interfaces;

namespace LANDETRO.FaxMaker.WCF.UpdateScheduler.Service
{
    internal class UpdateAction : ITriggerAction
    {
        #region ITriggerAction Members

        public ITrigger Trigger
        {
            get;
            set;
        }

        public bool Execute()
        {
            UpdateInstallationResult result = new UpdateSettingsService().InstallAvailableUpdates();

            // Both Succeeded and NothingToInstall count as success; any other installation result
            // makes Execute return false.
            return result == UpdateInstallationResult.Succeeded ||
                result == UpdateInstallationResult.NothingToInstall;
        }

        #endregion
    }
}
