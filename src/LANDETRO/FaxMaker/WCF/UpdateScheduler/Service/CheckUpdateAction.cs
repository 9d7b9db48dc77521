/*
 * Scheduled action that runs an update check through UpdateSettingsService and hands the check's
 * boolean result back to the scheduler.
 */
using LANDETRO.FaxMaker.WCF.Update.Service;
using LANDETRO.FaxMaker.WCF.Update.ServiceObjects;
using SchedulingFramework.Interfaces;

namespace LANDETRO.FaxMaker.WCF.UpdateScheduler.Service
{
    internal class CheckUpdateAction : ITriggerAction
    {
        #region ITriggerAction Members

        public ITrigger Trigger
        {
            get;
            set;
        }

        public bool Execute()
        {
            return new UpdateSettingsService().CheckForUpdates();
        }

        #endregion
    }
}
