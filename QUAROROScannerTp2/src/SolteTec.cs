/*
 * Builds the scanner stack once per remoted instance: a main logger, a worker logger, a Tp2Device
 * worker, and a WelleNex manager that receives both loggers and the device. Any exception thrown
 * while building it is logged and rethrown, so a failed instance never serves calls. The lifetime
 * override keeps the instance from expiring between client calls. The int overloads cast their
 * argument to the enum and forward it.
 */
using System;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Diagnostics;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

using QUARORO.Sci.Log;
using QUARORO.Sci;
using QUARORO.Sci.Man;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Remoting facade for one shared scanner. Every client call goes straight to _scannerManager.
    /// Only the lifecycle calls (Startup, Suspend, Resume, Shutdown) check the caller id, and they
    /// act only for "DralaBexProxy".
    /// </summary>
    public class SolteTec : MarshalByRefObject, INorriTra, IDralaBex
    {
        /// <summary>
        /// Logger settings given to both LogWriter instances.
        /// </summary>
        private const string SCANNERTYPE = "SolteTec";
        private const string LOGNAME = "QuaroroCorp";
        private const string SECUREAPPNAME = "736Tp2UsbScanner";
        /// <summary>
        /// Set only when the constructor succeeds; every client method uses it.
        /// </summary>
        private WelleNex _scannerManager = null;

        public SolteTec()
        {
            LogWriter loggerMain = new LogWriter(
                true,
                SCANNERTYPE,
                LOGNAME,
                SECUREAPPNAME);

            // If building the device or the manager throws, the exception is traced and passed
            // on: without its manager the object cannot serve a call.
            try
            {
                // The worker logger is shared by the device and the manager; the main logger goes
                // only to the manager.
                LogWriter loggerWorkerThread = new LogWriter(
                    true, 
                    SCANNERTYPE,
                    LOGNAME,
                    SECUREAPPNAME
                    );
                
                loggerMain.Trace("REMOTE - SolteTec - Constructor");

                // The device is created before the manager because the manager takes it as its
                // worker.
                IScannerDevice worker = new Tp2Device(ref loggerWorkerThread);
                
                _scannerManager = new WelleNex(
                    ref loggerMain,
                    ref loggerWorkerThread,
                    ref worker);
            }
            catch (Exception e)
            {
                loggerMain.Trace("REMOTE - SolteTec - Constructor - Exception: " + e.Message);
                throw;
            }
            finally
            {
                // Runs whether construction succeeded or threw.
                loggerMain.LogTrace(150);
            }
        }

        // This is needed by .NET remoting to keep object alive
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires this object, so its manager and device
            // last as long as the host process.
            return null;
        }

        public bool Startup(string id)
        {
            // Only reports whether the id matches; nothing is started. A null id throws in Equals,
            // as it does in the other lifecycle methods.
            return (id.Equals("DralaBexProxy"));
        }

        public void Suspend(string id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                // Sets the manager's Suspend flag; Resume clears it for the same id.
                _scannerManager.Suspend = true;
            }
        }

        public string ClaimScanner(string userid, ScannerType scannertype)
        {
            // The scanner type is not passed to the manager; this claims exactly as the
            // single-argument overload does.
            return _scannerManager.Claim(userid);
        }

        public string ClaimScanner(string userid)
        {
            return _scannerManager.Claim(userid);
        }

        public string SetBaselineOperationXml(string userid, string baselineoperationxml)
        {
            return _scannerManager.SetBaselineOperationXml(userid, baselineoperationxml);
        }
        
        public string ReleaseScanner(string userid)
        {
            return _scannerManager.Release(userid);
        }

        public string StartOperation(string userid, StartType starttype, string startoperationxml)
        {
            return _scannerManager.StartOperation(userid, starttype, startoperationxml);
        }

        public string StartOperation(string userid, int starttype, string startoperationxml)
        {
            // The int is cast directly, so a value with no named StartType member is still
            // forwarded.
            return _scannerManager.StartOperation(userid, (StartType)starttype, startoperationxml);
        }

        public string CompleteOperation(string userid, CompleteType completetype, string completeoperationxml)
        {
            return _scannerManager.CompleteOperation(userid, completetype, completeoperationxml);
        }

        public string CompleteOperation(string userid, int completetype, string completeoperationxml)
        {
            // The cast is done the same way as in the int StartOperation overload.
            return _scannerManager.CompleteOperation(userid, (CompleteType)completetype, completeoperationxml);
        }

        public string GetScannerXml(string userid)
        {
            return _scannerManager.GetScannerXml(userid);
        }

        public string GetOperationXml(string userid)
        {
            return _scannerManager.GetOperationXml(userid);
        }

        public string GetResponseXml(string userid, bool wait)
        {
            return _scannerManager.GetResponseXml(userid, wait);
        }

        public string GetState(string userid)
        {
            return _scannerManager.GetState(userid);
        }

        public string GetSciVersion()
        {
            // Always returns an empty string.
            return string.Empty;
        }

        public void Resume(string id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                _scannerManager.Suspend = false;
            }
        }

        public bool Shutdown(string id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                // Calls the manager's Shutdown and returns true only for the proxy id; any other
                // id changes nothing and returns false.
                _scannerManager.Shutdown();

                return true;
            }
            else
                return false;
        }
    }
}
