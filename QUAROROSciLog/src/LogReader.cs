/*
 * Reads entries from a named event log as formatted text, or clears that log. The constructor
 * checks the app code once. Without the "736" prefix no log is opened, so ReadEvents returns an
 * empty string and DeleteEvents does nothing. ReadEvents keeps an entry only if it passes the type
 * flags, an inclusive time window and the hidden-source list.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace QUARORO.Sci.Log
{
    public class LogReader
    {
        #region Constructor

        public LogReader(string logname, string appcode)
        {
            _allow = appcode.StartsWith("736");
            if(!_allow) return;

            _eventLog = new EventLog(logname);
        }

        #endregion

        #region Public Methods
        // Returns the events from the Event Log with entry date stamp between the 2 given dates.
        public string ReadEvents(DateTime startdate, DateTime enddate, bool info, bool warn, bool error, string hiddensources)
        {
            if(!_allow) return String.Empty;
            StringBuilder sb = new StringBuilder();
            DateTime curdate;

            foreach (EventLogEntry entry in _eventLog.Entries)
            {

                // Entry types other than Error, Warning and Information are always skipped,
                // whatever the flags.
                if (!((entry.EntryType == EventLogEntryType.Error & error) ||
                    (entry.EntryType == EventLogEntryType.Warning & warn) ||
                    (entry.EntryType == EventLogEntryType.Information & info)))
                {
                    continue;
                }


                curdate = entry.TimeWritten;
                long curticks = curdate.Ticks;
                long startticks = startdate.Ticks;
                long endticks = enddate.Ticks;

                // Both ends are inclusive: equal start and end dates keep only entries written at
                // that exact tick.
                if( curticks >= startticks && curticks <= endticks)
                {
                    // Matches on a bracketed name, so "[Svc]" in "[Svc][Db]" hides source Svc.
                    if(!hiddensources.Contains("[" + entry.Source + "]"))
                    {
                        sb.Append(entry.EntryType.ToString() + " - " + entry.Source + Environment.NewLine +
                                  entry.Message + Environment.NewLine +
                            "*******************************************************************************" + Environment.NewLine);
                    }
                }
            }
            return sb.ToString();
        }

        internal void DeleteEvents()
        {
            if(!_allow) return;
                    
            //delete the eventlog entries
            try
            {
                // Any failure from Clear is swallowed, so the caller cannot tell whether entries
                // were removed.
                _eventLog.Clear();
            }
            catch {}
        }
        #endregion
        #region Private Members
        private EventLog _eventLog = null;
        private bool _allow = false;
        #endregion
    }
}
