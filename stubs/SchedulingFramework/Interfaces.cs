// Stand-in for the SchedulingFramework library, which no package registry serves: the interfaces of its
// jobs, triggers and trigger actions, with the members that the plug-in and this stand-in call.
using System;

namespace SchedulingFramework.Interfaces
{
    public interface ITriggerAction
    {
        ITrigger Trigger { get; set; }

        bool Execute();
    }

    public interface ITrigger
    {
        Guid ID { get; set; }

        ITriggerAction Action { get; }

        /// <summary>
        /// The next occurrence in UTC, or null when there is none.
        /// </summary>
        DateTime? NextTrigger { get; }

        /// <summary>
        /// Moves the trigger on to the occurrence that follows its next one.
        /// </summary>
        void MoveNext();
    }

    public interface IJob
    {
        Guid ID { get; }

        DateTime? NextTrigger { get; }

        void AddTrigger(ITrigger trigger);

        void Run();
    }
}
