/*
 * Holds one queued command: its type, id and detail text going in, and the response, exception and
 * wait handle coming back from the thread that runs it.
 */
using System;
using System.Threading;
using QUARORO.Sci.Xml;

namespace QUARORO.Sci.Man
{
    internal class CommandItem
    {
        private ManualResetEvent _signal;
        private CommandType _command;

        public CommandType CommandType
        {
            get { return _command; }
            set { _command = value; }
        }

        public long CommandId
        {
            get { return _commandId; }
            set { _commandId = value; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        public bool Block
        {
            get { return _block; }
            set { _block = value; }
        }

        public string Response
        {
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// CommandThread sets this event on failure after storing CommandException, so a caller
        /// waiting on it wakes and can read the error.
        /// </summary>
        public ManualResetEvent Signal
        {
            get { return _signal; }
            set { _signal = value; }
        }

        public Exception CommandException
        {
            get { return _commandException; }
            set { _commandException = value; }
        }

        private string _details = string.Empty;
        /// <summary>
        /// Starts as "Fail", so an item that nobody answers reads as a failure.
        /// </summary>
        private string _response = "Fail";
        private long _commandId = 0;
        private Exception _commandException = null;
        private bool _block = false;
    }
}
