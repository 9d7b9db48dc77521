namespace LANDETRO.FaxMaker.WCF.Update.ServiceObjects
{
    public interface IUpdateScheduler
    {
        /// <summary>
        /// Resyncs the schedule with the stored update settings.
        /// </summary>
        void CalculateNextJobRun();
    }
}
