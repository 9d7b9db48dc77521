// Stand-in for the SchedulingFramework library, which no package registry serves: schedules, jobs and the
// scheduler that finds the jobs due next.
using System;
using System.Collections.Generic;
using System.Linq;
using SchedulingFramework.Interfaces;

namespace SchedulingFramework
{
    public class ScheduleDefinition
    {
        public enum FrequencyType
        {
            Daily
        }

        public FrequencyType Frequency { get; set; }

        /// <summary>
        /// Local time of day of each occurrence.
        /// </summary>
        public TimeSpan Time { get; set; }
    }

    public class Job : IJob
    {
        private readonly List<ITrigger> _triggers = new List<ITrigger>();

        public Job(Guid id, string name)
        {
            ID = id;
        }

        public Guid ID { get; }

        public DateTime? NextTrigger
        {
            get { return _triggers.Min(x => x.NextTrigger); }
        }

        public void AddTrigger(ITrigger trigger)
        {
            _triggers.Add(trigger);
        }

        /// <summary>
        /// Executes the action of each trigger due at the job's next trigger time and moves it on.
        /// </summary>
        public void Run()
        {
            DateTime? due = NextTrigger;

            foreach (ITrigger trigger in _triggers.Where(x => x.NextTrigger == due).ToList())
            {
                trigger.Action.Execute();
                trigger.MoveNext();
            }
        }
    }

    public class JobScheduler
    {
        private readonly List<IJob> _jobs = new List<IJob>();
        private List<IJob> _nextJobs = new List<IJob>();

        public JobScheduler(string name)
        {
        }

        /// <summary>
        /// The earliest next trigger of the jobs in UTC, as of the last CalculateNextJobRun.
        /// </summary>
        public DateTime? NextJobRun { get; private set; }

        /// <summary>
        /// Milliseconds from now to NextJobRun; 0 when there is none. A timer counts on a coarse clock and may
        /// fire up to one tick of it (16 ms at most) early, when the run is not yet due: a coming run gets
        /// that margin.
        /// </summary>
        public long NextJobRunDueTime
        {
            get
            {
                if (!NextJobRun.HasValue)
                    return 0;

                long dueTime = (long)Math.Ceiling((NextJobRun.Value - DateTime.UtcNow).TotalMilliseconds);
                return dueTime > 0 ? dueTime + 16 : dueTime;
            }
        }

        public void AddJobs(IEnumerable<IJob> jobs)
        {
            _jobs.AddRange(jobs);
        }

        public void RemoveAllJobs()
        {
            _jobs.Clear();
        }

        public void CalculateNextJobRun()
        {
            NextJobRun = _jobs.Min(x => x.NextTrigger);
            _nextJobs = _jobs.Where(x => NextJobRun.HasValue && x.NextTrigger == NextJobRun).ToList();
        }

        public IList<IJob> GetNextScheduledJobs()
        {
            return _nextJobs.ToList();
        }
    }
}
