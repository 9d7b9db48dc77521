using SchedulingFramework;

namespace LANDETRO.FaxMaker.Settings
{
    public class UpdatesConfiguration
    {
        public bool AutoUpdates { get; set; }

        /// <summary>
        /// When the automatic update install runs.
        /// </summary>
        public ScheduleDefinition Occurrence { get; set; }
    }
}
