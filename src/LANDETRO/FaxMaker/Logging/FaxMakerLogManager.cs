/*
 * Hands out file loggers: GetLogger turns a name into a path in the program's base folder, and
 * each FileLogger formats a message, tags it with a level and the local time, and appends one line
 * per call.
 */
using System;
using System.IO;

namespace LANDETRO.FaxMaker.Logging
{
    public static class FaxMakerLogManager
    {
        /// <summary>
        /// Returns a logger that writes to '&lt;name&gt;.log' in the program's folder; unless append is set,
        /// the file is started anew.
        /// </summary>
        public static IFaxMakerLogger GetLogger(string name, bool append)
        {
            return new FileLogger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log"), append);
        }

        private class FileLogger : IFaxMakerLogger
        {
            private readonly string _path;

            public FileLogger(string path, bool append)
            {
                _path = path;
                // Truncating once, at construction, means every later write appends; with append
                // set, lines from earlier runs stay in the file.
                if (!append)
                    File.WriteAllText(path, String.Empty);
            }

            public void Info(string format, params object[] args)
            {
                // String.Format still parses braces when no args are passed, so a literal brace in
                // a message must be doubled.
                Write("INFO", String.Format(format, args));
            }

            public void InfoFormat(string format, params object[] args)
            {
                // Delegates to Info, so both names write identical lines.
                Info(format, args);
            }

            public void Error(Exception exc)
            {
                Write("ERROR", exc.ToString());
            }

            private void Write(string level, string message)
            {
                lock (this)
                {
                    // Each line is the local time to milliseconds, the level, the message and a
                    // newline; the lock keeps this instance's appends from overlapping.
                    File.AppendAllText(_path, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
        }
    }
}
