// Stand-in for the SchedulingFramework library, which no package registry serves: a trigger that fires
// at each occurrence of a schedule between a start and an optional end date.
using System;
using SchedulingFramework.Interfaces;

namespace SchedulingFramework.Triggers
{
    public class Trigger : ITrigger
    {
        private readonly ScheduleDefinition _schedule;
        private readonly DateTime _startDate;
        private readonly DateTime? _endDate;

        public Trigger(ScheduleDefinition schedule, DateTime startDate, DateTime? endDate, ITriggerAction action)
        {
            _schedule = schedule;
            _startDate = startDate;
            _endDate = endDate;
            Action = action;
            action.Trigger = this;
            NextTrigger = OccurrenceAfter(DateTime.UtcNow);
        }

        public Guid ID { get; set; }

        public ITriggerAction Action { get; }

        public DateTime? NextTrigger { get; private set; }

        public void MoveNext()
        {
            if (NextTrigger.HasValue)
                NextTrigger = OccurrenceAfter(NextTrigger.Value);
        }

        /// <summary>
        /// The first daily occurrence (a local date plus the schedule's time) after the given UTC time and
        /// not before the start date, in UTC; null when it lies past the end date.
        /// </summary>
        private DateTime? OccurrenceAfter(DateTime utc)
        {
            DateTime after = utc.ToLocalTime();
            DateTime occurrence = (after > _startDate ? after : _startDate).Date + _schedule.Time;

            while (occurrence <= after || occurrence < _startDate)
                occurrence = occurrence.AddDays(1);

            if (_endDate.HasValue && occurrence > _endDate.Value)
                return null;

            return occurrence.ToUniversalTime();
        }
    }
}
