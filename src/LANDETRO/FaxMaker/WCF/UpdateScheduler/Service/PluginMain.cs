/*
 * Runs update jobs on a schedule read from the database. A check job is always built, and an
 * install job is added when the stored settings enable automatic updates; both are loaded into a
 * JobScheduler, and a one-shot timer is armed for the next due run. Each timer tick starts the due
 * jobs on parallel tasks, then re-syncs from the database and re-arms the timer. Every sync locks
 * on the scheduler instance, and CalculateNextJobRun waits on an event that is cleared while a
 * tick starts jobs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SchedulingFramework;
using System.Threading;
using System.Threading.Tasks;
using LANDETRO.Common.WCF.Base;
using LANDETRO.FaxMaker.Settings;
using LANDETRO.FaxMaker.WCF.Update.ServiceObjects;
using SchedulingFramework.Interfaces;
using SchedulingFramework.Triggers;

namespace LANDETRO.FaxMaker.WCF.UpdateScheduler.Service
{
    public class PluginMain : WCFServiceBase, IUpdateScheduler, IServiceBaseCommon, IDisposable
    {
        #region consts

        /// <summary>
        /// A database schedule whose next run is more than this many days away is not loaded, and
        /// the update trigger's start date lies this many days in the past.
        /// </summary>
        private const int TIMER_INTERVAL_MAX_DAYS = 60;

        #endregion

        #region variables

        /// <summary>
        /// Signaled except while a tick is starting jobs; CalculateNextJobRun blocks on it.
        /// </summary>
        private ManualResetEventSlim _evtProcessJobs;
        private Timer _jobScheduleTimer;
        private CultureInfo _applicationCulture;
        private CultureInfo _applicationUICulture;
        private JobScheduler _jobScheduler;
        private List<Task> _jobTasks;

        #endregion

        #region ctor

        public PluginMain()
        {
            _evtProcessJobs = new ManualResetEventSlim(true);
            // Created without a due time, so it does not fire until UpdateSchedulerTimer calls
            // Change.
            _jobScheduleTimer = new Timer(o => JobScheduleTimer_OnTimeElapsed());
            _jobScheduler = new JobScheduler("FaxMaker Update Scheduler");
            _jobTasks = new List<Task>();
            _applicationCulture = Thread.CurrentThread.CurrentCulture;
            _applicationUICulture = Thread.CurrentThread.CurrentUICulture;

            UpdateSchedulerTimer();
        }

        #endregion

        #region methods

        private void JobScheduleTimer_OnTimeElapsed()
        {
            Task[] tasks = null;

            try
            {
                // Cleared before taking the lock, so CalculateNextJobRun cannot re-sync until the
                // due jobs are started and the timer is re-armed.
                _evtProcessJobs.Reset();

                lock (_jobScheduler)
                {
                    tasks = StartJobs();
                    _jobTasks.AddRange(tasks);

                    // The timer fires only once per Change, so this sync is what arms it for the
                    // next run.
                    UpdateSchedulerTimer();
                }
            }
            catch (Exception exc)
            {
                Logger.FileLogger.Error(exc);
            }
            finally
            {
                // Set before waiting on the jobs, so callers are not blocked while they run. If
                // StartJobs threw, tasks is still null, and WaitTasks logs the exception from
                // WaitAll.
                _evtProcessJobs.Set();

                WaitTasks(tasks);
                _jobTasks.RemoveAll(x => x.IsCompleted);
            }
        }

        public void CalculateNextJobRun()
        {
            // Blocks while a tick is starting jobs, then re-syncs under the same lock the tick
            // uses.
            _evtProcessJobs.Wait();

            lock (_jobScheduler)
            {
                UpdateSchedulerTimer();
            }
        }

        /// <summary>
        /// Builds the database jobs in a throwaway scheduler and copies them into _jobScheduler
        /// only when they differ. It returns false and changes nothing when the database schedule
        /// has no positive due time or its next run is more than 60 days ahead; a run 90 days out,
        /// for example, is ignored.
        /// </summary>
        private bool SyncJobs()
        {
            var oldJobs = _jobScheduler.GetNextScheduledJobs();

            var scheduleJobs = GetDatabaseJobs();
            JobScheduler databaseJobScheduler = new JobScheduler(String.Empty);
            databaseJobScheduler.AddJobs(scheduleJobs);
            databaseJobScheduler.CalculateNextJobRun();

            if (databaseJobScheduler.NextJobRunDueTime > 0 && databaseJobScheduler.NextJobRun <= DateTime.UtcNow.AddDays(TIMER_INTERVAL_MAX_DAYS))
            {
                bool jobsChanged = false;
                var newJobs = databaseJobScheduler.GetNextScheduledJobs();

                // An empty current set or a different count is treated as a change without
                // comparing items.
                if (oldJobs.Count == 0 || oldJobs.Count != newJobs.Count)
                {
                    jobsChanged = true;
                }
                else
                {
                    //both collections have the same number of adjacent jobs, so make sure all jobs exists
                    jobsChanged = oldJobs.Join(
                        newJobs,
                        x => new { id = x.ID, nt = x.NextTrigger },
                        y => new { id = y.ID, nt = y.NextTrigger },
                        (x, y) => x).Count() != oldJobs.Count;
                }

                // With equal counts, the join above marks a change when fewer current jobs find a
                // new job with the same ID and NextTrigger than there are current jobs.
                if (jobsChanged)
                {
                    _jobScheduler.RemoveAllJobs();
                    _jobScheduler.AddJobs(newJobs);
                    _jobScheduler.CalculateNextJobRun();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The check job is always included; the update job is added only when stored settings
        /// exist and AutoUpdates is on.
        /// </summary>
        private IList<IJob> GetDatabaseJobs()
        {
            List<IJob> jobs = new List<IJob>();
            jobs.Add(CreateCheckUpdatesJob());

            using (var settingsStore = DatabaseManager.GetUpdateOptionsStore())
            {
                // Without a configuration rules connection there is no store, and only the check job.
                var updateConfig = settingsStore?.GetUpdateSettings();

                if (updateConfig != null && updateConfig.AutoUpdates)
                {
                    jobs.Add(CreateUpdateJob(updateConfig));
                }
            }

            return jobs;
        }

        public void Dispose()
        {
            Logger.FileLogger.Info("Method: Dispose");

            // Waits for a running timer tick and its jobs, which still use the fields released below.
            using (var tickDone = new ManualResetEvent(false))
            {
                _jobScheduleTimer.Dispose(tickDone);
                tickDone.WaitOne();
            }

            _evtProcessJobs.Dispose();
            _evtProcessJobs = null;
            _jobScheduleTimer = null;
            _applicationCulture = null;
            _applicationUICulture = null;
            _jobScheduler = null;
            _jobTasks = null;
        }

        /// <summary>
        /// Create a CheckUpdates job
        /// </summary>
        private IJob CreateCheckUpdatesJob()
        {
            // Fires daily at midnight, counting from today, and runs CheckUpdateAction.
            ITrigger trigger = new Trigger(new ScheduleDefinition()
            {
                Frequency = ScheduleDefinition.FrequencyType.Daily,
                Time = TimeSpan.Zero
            },
                DateTime.Today, null, new CheckUpdateAction());

            trigger.ID = Guid.NewGuid();

            IJob job = new Job(trigger.ID, "Checking for updates...");
            job.AddTrigger(trigger);

            return job;
        }

        /// <summary>
        /// Create a Update job
        /// </summary>
        private IJob CreateUpdateJob(UpdatesConfiguration updatesConfig)
        {
            // Uses the stored occurrence with a start date 60 days before now, and runs
            // UpdateAction.
            ITrigger trigger = new Trigger(updatesConfig.Occurrence,
                DateTime.Now.AddDays(-TIMER_INTERVAL_MAX_DAYS), null, new UpdateAction());

            trigger.ID = Guid.NewGuid();

            IJob job = new Job(trigger.ID, "Checking and applying updates...");
            job.AddTrigger(trigger);

            return job;
        }

        private Task[] StartJobs()
        {
            var jobs = _jobScheduler.GetNextScheduledJobs();

            Logger.FileLogger.InfoFormat("Execute '{0}' jobs using", jobs.Count);
            List<Task> jobTasks = new List<Task>();

            //iterate over jobs and create new tasks where these jobs can execute in parallel
            foreach (var job in jobs)
            {
                Logger.FileLogger.InfoFormat("Update ID '{0}'. Create Task which needs to be executed", job.ID);
                var task = new Task(job.Run);
                task.Start();
                jobTasks.Add(task);
            }

            return jobTasks.ToArray();
        }

        private void WaitTasks(Task[] tasks)
        {
            try
            {
                // Exceptions from WaitAll, including job failures wrapped in an
                // AggregateException, are logged rather than rethrown, so the tick's cleanup still
                // runs.
                Task.WaitAll(tasks);
            }
            catch (Exception exc)
            {
                Logger.FileLogger.Error(exc);
            }
        }

        /// <summary>
        /// Re-arms the timer only when SyncJobs replaced the jobs and the new due time is positive;
        /// otherwise the timer keeps its previous setting.
        /// </summary>
        private void UpdateSchedulerTimer()
        {
            if (SyncJobs())
            {
                long dueTime = _jobScheduler.NextJobRunDueTime;

                if (dueTime > 0)
                {
                    // Reapplies the cultures captured in the constructor, so the local time logged
                    // below uses the application's format.
                    Thread.CurrentThread.CurrentCulture = _applicationCulture;
                    Thread.CurrentThread.CurrentUICulture = _applicationUICulture;

                    Logger.FileLogger.Info("JobScheduleTimer wakes up again on '{0}'", _jobScheduler.NextJobRun.Value.ToLocalTime().ToString());
                    // A period of 0 makes this a single callback after dueTime milliseconds; the
                    // next tick must re-arm the timer.
                    _jobScheduleTimer.Change(dueTime, 0);
                }
            }
        }

        #endregion

        #region IServiceBaseCommon Members

        /// <summary>
        /// Explicit interface member that forwards to the base class Alive.
        /// </summary>
        void IServiceBaseCommon.Alive()
        {
            base.Alive();
        }

        #endregion
    }
}
