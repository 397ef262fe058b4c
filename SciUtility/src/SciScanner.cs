/*
 * Wraps one CDralaBex scanner-interface object for a single user id, which is passed with every
 * call to claim a scanner, start and complete operations, read state and XML, and fetch responses.
 * GetResponseWait polls for a response on the calling thread while still pumping Windows messages.
 * The Stop flag only has an effect while that wait is running.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using QUARORO.Sci;

namespace Sci.Utility
{
    class SciScanner
    {
        CDralaBex _sciDll = null;
        string _userId = string.Empty;
        bool _waiting = false;
        bool _stop = false;

        internal SciScanner(string userid)
        {
            _sciDll = new CDralaBex();
            _userId = userid;
        }
        /// <summary>
        /// The setter ignores assignments unless a GetResponseWait loop is in progress, so a Stop
        /// set beforehand cannot cancel the next wait.
        /// </summary>
        internal bool Stop
        {
            get { return _stop; }
            set
            {
                if (_waiting)
                {
                    _stop = value;
                }
            }
        }
        internal string State
        {
            get
            {
                return _sciDll.GetState(_userId);
            }
        }
        internal string ScannerXml
        {
            get { return _sciDll.GetScannerXml(_userId); }
        }
        internal string OperationXml
        {
            get { return _sciDll.GetOperationXml(_userId); }
        }

        internal string SciVersion
        {
            get
            {
                if (_sciDll == null)
                    return string.Empty;
                return _sciDll.GetSciVersion();
            }
        }

        internal bool ClaimScanner(ScannerType scannertype)
        {
            string result = _sciDll.ClaimScanner(_userId, scannertype);
            // Only the exact, case-sensitive string "Success" counts as a successful claim; any
            // other text returns false.
            return result.Equals("Success");
        }
        internal void ReleaseScanner()
        {
            // Any exception from the release is discarded, so callers get no failure signal.
            try
            {
                _sciDll.ReleaseScanner(_userId);
            }
            catch { }
        }
        internal string CompleteOperation(CompleteType completetype)
        {
            return _sciDll.CompleteOperation(_userId, completetype, string.Empty);
        }
        internal string CompleteOperation(CompleteType completetype, string completedirectives)
        {
            return _sciDll.CompleteOperation(_userId, completetype, completedirectives);
        }
        internal string GetResponse(bool wait)
        {
            return _sciDll.GetResponseXml(_userId, wait);
        }
        /// <summary>
        /// Returns the first non-empty response, or whatever the last poll fetched (possibly empty)
        /// if Stop was set.
        /// </summary>
        internal string GetResponseWait()
        {
            string response = string.Empty;
            _waiting = true;
            try
            {
                while (true)
                {
                    response = GetResponse(false);
                    // The stop check follows the poll, so a response fetched in the same pass is
                    // still returned.
                    if (_stop)
                    {
                        _stop = false;
                        break;
                    }
                    // Waits 100 ms, then pumps the message queue, which lets UI handlers on this
                    // thread run and set Stop during the wait.
                    Thread.Sleep(100);
                    Application.DoEvents();
                    if (response.Length > 0)
                        break;
                }
            }
            finally
            {
                // Cleared even on exceptions, so later Stop assignments outside a wait are
                // ignored, and a Stop that came with the response ends only this wait.
                _waiting = false;
                _stop = false;
            }
            return response;
        }
        internal string StartOperation(StartType starttype, string operationxml)
        {
            return _sciDll.StartOperation(_userId, starttype, operationxml);
        }
    }
}
