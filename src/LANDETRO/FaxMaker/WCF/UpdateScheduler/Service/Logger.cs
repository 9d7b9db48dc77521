/*
 * Provides one shared file logger for the update scheduler, created once by the static
 * constructor.
 */
using System;
using LANDETRO.FaxMaker.Logging;

namespace LANDETRO.FaxMaker.WCF.UpdateScheduler.Service
{
    internal static class Logger
    {
        public static IFaxMakerLogger FileLogger { get; set; }

        static Logger()
        {
            string loggerName = "AS.Plugins.WCF.UpdateScheduler";

            FileLogger = FaxMakerLogManager.GetLogger(loggerName, false);
            if (FileLogger == null)
            {
                // Throwing here makes the first use of Logger fail with a
                // TypeInitializationException.
                throw new NullReferenceException(string.Format("Failed to initialize logger {0}", loggerName));
            }
        }
    }
}
