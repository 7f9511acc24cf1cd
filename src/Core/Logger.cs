/*
 * Writes messages and exceptions to the Windows event log under a given source. Every write goes
 * through WriteMessage, which swallows any exception from the log. The exception overloads log
 * ex.ToString(), alone or after a context line, always as an Error entry.
 */
using System;
using System.Diagnostics;

namespace VellevanX.Core.Logger
{
    public enum TraceType
    {
        User = 1
    }

    public static class Logger
    {
        /// <summary>
        /// Writes to the system event log. Callers log from inside catch blocks, so no write ever
        /// throws.
        /// </summary>
        public static class SystemEventLog
        {
            public static void WriteMessage(string source, string message, EventLogEntryType type, int eventID, short category)
            {
                try
                {
                    // WriteEntry can throw, for example when the source is not registered and
                    // cannot be created.
                    EventLog.WriteEntry(source, message, type, eventID, category);
                }
                catch
                { }
            }

            public static void WriteException(string source, Exception ex, int eventID, short category)
            {
                WriteMessage(source, ex.ToString(), EventLogEntryType.Error, eventID, category);
            }

            public static void WriteException(string source, string context, Exception ex, int eventID, short category)
            {
                WriteMessage(source, context + Environment.NewLine + ex, EventLogEntryType.Error, eventID, category);
            }
        }
    }
}
