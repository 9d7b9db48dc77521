/*
 * Logging contract: formatted info lines and exceptions, implemented by the file logger.
 */
using System;

namespace LANDETRO.FaxMaker.Logging
{
    public interface IFaxMakerLogger
    {
        void Info(string format, params object[] args);

        void InfoFormat(string format, params object[] args);

        void Error(Exception exc);
    }
}
