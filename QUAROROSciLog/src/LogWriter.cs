using System;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace QUARORO.Sci.Log
{
    public class LogWriter
    {
        #region Constructor

        public LogWriter( bool tracelevellogging, string source, string logname, string appcode)
        {
            // Only an application code beginning with "736" enables this writer; otherwise every
            // public method returns at once and the event log is never opened or created.
            _allow = appcode.StartsWith("736");
            if(!_allow) return;

            _traceEnabled = tracelevellogging;
            _source = source;
            _logname = logname;
            _singletrace = false;
            Initialize();
        }
        #endregion

        #region Public Properties

        public string LogName
        {
            get { return _logname; }
        }
        public string Source 
        {
            get { return _source; }
        }
        public bool TraceLevelLogging
        {
            set { _traceEnabled = value; }
            get { return _traceEnabled; }
        }

        public bool Singletrace 
        {
            set { _singletrace = value; }
            get { return _singletrace; }
        }
        #endregion

        #region Public Methods
        /// <summary> 
        /// Adds text to the Trace. If the Level is not set to "Trace" then this method does nothing. The message text will be logged to the 
        /// active Event Log when the method LogTrace is called.
        /// </summary> 
        public void Trace( string message )
        {
            if(!_allow) return;
            if (!_traceEnabled) return;

            // In single trace mode every trace line becomes its own event entry immediately and is
            // not buffered; LogTrace and ClearTrace then do nothing.
            if(_singletrace)
            {
                WriteLogEntry(EventLogEntryType.Information, 0, message );
                return;
            }

            lock (_SyncTraceObject)
            {
                // The timestamp uses local time with a colon before the milliseconds.
                string traceEntry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message;
                if (_trace != null)
                {
                    _trace.Append(traceEntry + Environment.NewLine);
                }
            }
        }
        /// <summary>  
        /// Uses eventid = 0 and logs the current Trace message as an information event.
        /// </summary>  
        public void LogTrace()
        {
            if(!_allow) return;
            LogTrace(0);
        }
        /// <summary>  
        /// Logs the current Trace message as an information event using the given eventid.
        /// </summary> 
        public void LogTrace(int eventid)
        {
            if(!_allow) return;
            if(_singletrace) return;
            string messageTrace = string.Empty;
            // The buffer is copied and emptied under the lock so lines added by other threads
            // during the event write go to the next batch.
            lock (_SyncTraceObject)
            {
                if (_trace != null)
                {
                    messageTrace = _trace.ToString();
                    _trace.Length = 0;
                }
            }
            // This goes through LogInformation, so nothing is written when trace logging is off,
            // and the buffer is still emptied.
            LogInformation(eventid, messageTrace);
        }

        public void ClearTrace()
        {
            if(!_allow) return;
            if(_singletrace) return;
            string messageTrace = string.Empty;
            lock (_SyncTraceObject)
            {
                if (_trace != null)
                {
                    _trace.Length = 0;
                }
            }
            // messageTrace is always empty here, and an empty message writes no entry, so this
            // call has no effect on the log.
            LogInformation(0, messageTrace);
        }
        /// <summary>
        /// Logs the given message as an information event using eventid = 0.
        /// </summary> 
        public void LogInformation(string message)
        {
            if(!_allow) return;
            LogInformation(0, message);
        }
        /// <summary> 
        /// Logs the given message as an information event using the given eventid.
        /// </summary> 
        public void LogInformation(int eventid, string message)
        {
            if(!_allow) return;
            // Information events, including flushed trace batches, are dropped unless trace
            // logging is enabled; warnings and errors are not gated this way.
            if(!_traceEnabled) return;
            WriteLogEntry(EventLogEntryType.Information, eventid, message );
        }
        /// <summary> 
        /// Logs the given message as a warning event, using eventid = 0, after logging "**** WARNING ****".
        /// </summary>
        public void LogWarning(string message)
        {
            if(!_allow) return;
            // The marker goes only into the trace buffer, while the warning itself is written to
            // the event log directly, regardless of the trace setting.
            Trace("**** WARNING ****");
            EventLogWarning(message);
        }
        /// <summary> 
        /// Logs the given message with specfied trace id as a warning event, using eventid = 0, after logging "**** WARNING ****".
        /// </summary> 
        public void LogWarning(string traceid, string message)
        {
            if(!_allow) return;
            Trace("**** WARNING ****" + traceid);
            EventLogWarning(message);
        }
        /// <summary> 
        /// Logs the given message as a warning event using a specfied eventid, after logging "**** WARNING ****".
        /// </summary>
        public void LogWarning(int eventid, string message)
        {
            if(!_allow) return;
            Trace("**** WARNING ****");
            EventLogWarning(eventid, message);
        }
        /// <summary> 
        /// Logs the given message as an error using eventid = 0 after logging "**** ERROR ****". 
        /// </summary> 
        public void LogError(string traceid, string message)
        {
            if(!_allow) return;
            Trace("**** ERROR ****" + traceid);
            EventLogError(message);
        }
        /// <summary> 
        /// Logs the given message as an error using eventid = 0 after logging "**** ERROR ****". 
        /// </summary> 
        public void LogError(string message)
        {
            if(!_allow) return;
            Trace("**** ERROR ****");
            EventLogError(message);
        }
        /// <summary> 
        /// Logs the given message as an error using the given eventid after logging "**** ERROR ****". 
        /// </summary> 
        public void LogError(int eventid, string message)
        {
            if(!_allow) return;
            Trace("**** ERROR ****");
            EventLogError(eventid, message);
        }
        /// <summary> 
        /// Logs the given message as an information event using eventid = 0.
        /// This is a direct Event Log logging facility and no trace applies only the active event log is written.
        /// </summary>
        public void EventLogInformation(string message)
        {
            if(!_allow) return;
            // Direct event log writes prepend the local timestamp themselves, unlike
            // LogInformation, which writes the text as given.
            WriteLogEntry(EventLogEntryType.Information, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message );
        }
        /// <summary> 
        /// Logs the given message as a warning event using eventid = 0.
        /// This is a direct Event Log logging facility and no trace applies only the active event log is written.
        /// </summary>
        public void EventLogWarning(string message)
        {
            if(!_allow) return;
            WriteLogEntry(EventLogEntryType.Warning, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message );
        }
        /// <summary> 
        /// Logs the given message as a warning event using the given eventid.
        /// This is a direct Event Log logging facility and no trace applies only the active event log is written.
        /// </summary>
        public void EventLogWarning(int eventid, string message)
        {
            if(!_allow) return;
            WriteLogEntry(EventLogEntryType.Warning, eventid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message );
        }
        /// <summary> 
        /// Logs the given message as an error using eventid = 0. This is a direct Event Log logging facility and no trace applies
        /// only the active event log is written.
        /// </summary> 
        public void EventLogError(string message)
        {
            if(!_allow) return;
            WriteLogEntry(EventLogEntryType.Error, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message );
        }
        /// <summary> 
        /// Logs the given message as an error using eventid. This is a direct Event Log logging facility and no trace applies
        /// only the active event log is written.
        /// </summary> 
        public void EventLogError(int eventid, string message)
        {
            if (!_allow) return;
            WriteLogEntry(EventLogEntryType.Error, eventid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + ": " + message);
        }
        /// <summary>
        /// Builds a multi-line text of type, source, message and stack for the exception and only
        /// its first inner exception; deeper inner exceptions are not included.
        /// </summary>
        public string FormatException(Exception ex)
        {
            if (!_allow) return string.Empty;

            string Result = string.Empty;
            try
            {
                Result = Environment.NewLine + "Exception: [" + GetExceptionTypeName(ex) + "]" + Environment.NewLine +
                         "Source: [" + GetExceptionSource(ex) + "]" + Environment.NewLine +
                         "Message: " + GetExceptionMessage(ex) + Environment.NewLine +
                         "Stack: " + GetExceptionStackTrace(ex);
                if (ex.InnerException != null)
                {
                    Result = Result + Environment.NewLine + Environment.NewLine + "Inner Exception: [" + GetExceptionTypeName(ex.InnerException) + "]" + Environment.NewLine +
                         "Source: [" + GetExceptionSource(ex.InnerException) + "]" + Environment.NewLine +
                         "Message: " + GetExceptionMessage(ex.InnerException) + Environment.NewLine +
                         "Stack: " + GetExceptionStackTrace(ex.InnerException);
                }
                return Result;
            }
            catch (Exception eex)
            {
                // Whatever part was built before the failure is kept and the failure reason is
                // appended.
                return Result + Environment.NewLine + " Could not complete exception message. Exception:" + GetExceptionMessage(eex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>  
        /// Retrieves exception source.
        /// </summary> 
        private string GetExceptionSource(Exception ex)
        {
            try	
            {
                return ex.Source;
            }
            catch (Exception ex2) 
            {
                return "Exception accessing exception source: " + ex2.Message;
            }
        }
        /// <summary> 
        /// Retrieves exception type name.
        /// </summary>
        private string GetExceptionTypeName(Exception ex)
        {
            try	
            {
                return ex.GetType().Name;
            }
            catch (Exception ex2)
            {
                return "Exception accessing exception type name: " + ex2.Message;
            }
		}
        /// <summary>  
        /// Retrieves exception message.
        /// </summary> 
        private string GetExceptionMessage(Exception ex)
        {
            try	
            {
                return ex.Message;
            }
            catch (Exception ex2)
            {
                return "Exception accessing exception message: " + ex2.Message;
            }
        }
        /// <summary>  
        /// Retrieves exception stack trace.
        /// </summary> 
        private string GetExceptionStackTrace(Exception ex)
        {
            try	
            {
                return ex.StackTrace;
            }
            catch (Exception ex2)
            {
                return "Exception accessing exception stack Trace: " + ex2.Message;
            }
        }

        private void Initialize() 
        {
            lock (_SyncTraceObject)
            {
                _trace = new StringBuilder();
            }

            lock (_SyncEventObject)
            {
                //Check to see if our source exists
                try
                {
                    // Creating a source needs administrative rights; a failure is ignored so
                    // construction still proceeds with the existing registration.
                    if (!(EventLog.SourceExists(_source)))   EventLog.CreateEventSource(_source, _logname);
                }
                catch {};
                _eventLog = new EventLog(_logname, ".", _source);

                // Change the maximum Event log size to 5MB where the platform supports it (Mono
                // does not, and the log is still written there).
                try
                {
                    _eventLog.MaximumKilobytes = 5 * 1024;
                    _eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                }
                catch (NotSupportedException) {}
            }
        }

        private string GetAssemblyShortName()
        {
            // The assembly full name is cut at the first comma, leaving only the simple name
            // before the version and culture parts.
            return BaseFileName(Assembly.GetExecutingAssembly().FullName);
        }

        private string BaseFileName(string fileName)
        {
            int index = fileName.IndexOf(',');
            if (index != -1)
            {
                return fileName.Substring(0, index);
            }
            return fileName;
        }

        private void WriteLogEntry(EventLogEntryType eventtype, int eventid, string message)
        {
            lock (_SyncEventObject)
            {
                // Each event log entry is capped at 25600 characters, so longer text is split into
                // consecutive entries with the same type and id. A 60000 character message gives
                // entries of 25600, 25600 and 8800.
                while (message.Length > MaxMessageSize)
                {
                    _eventLog.WriteEntry(message.Substring(0, MaxMessageSize), eventtype, eventid);
                    message = message.Substring(MaxMessageSize);
                }
                // An empty message, or one whose length is an exact multiple of the chunk size,
                // writes no trailing empty entry.
                if (message.Length == 0)
                    return;
                _eventLog.WriteEntry(message, eventtype, eventid);
            }
        }
        #endregion 

        #region Private Members
        private const int MaxMessageSize = 25600;
        /// <summary>
        /// Both locks are static, so all writers in the process serialize their event writes and
        /// trace buffer updates, even across different logs.
        /// </summary>
        private static readonly object _SyncEventObject = new object();
        private static readonly object _SyncTraceObject = new object();
        private StringBuilder _trace = null;
        private bool _traceEnabled = false;
        private string _logname = String.Empty;
        private string _source = String.Empty;
        private EventLog _eventLog = null;
        private bool _singletrace = false;
        private bool _allow = false;
        #endregion Private Members

    }
}
