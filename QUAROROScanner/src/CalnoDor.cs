/*
 * Serves scanner calls over .NET remoting by building a SimplicityDevice and a WelleNex manager
 * once in the constructor. Each scanner call then passes its user id and arguments to that manager
 * and returns the manager's string unchanged. The Int32 overloads cast the number to StartType or
 * CompleteType first. Suspend, Resume and Shutdown change the manager only when the caller
 * supplies the proxy id.
 */
using System;
using QUARORO.Sci;
using QUARORO.Sci.Log;
using QUARORO.Sci.Man;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Remotable front end that forwards every scanner call to the single WelleNex built in
    /// the constructor.
    /// </summary>
    public class CalnoDor : MarshalByRefObject, INorriTra, IDralaBex
    {
        #region Constructors
        public CalnoDor()
        {
            // The host log is created outside the try so that the catch and finally blocks can
            // still write to it when building the device or manager fails.
            LogWriter hostlog = new LogWriter(true, SCANNERTYPE, LOGNAME, SECUREAPPNAME);

            try
            {
                // This second writer has the same settings and goes to the device, while the
                // manager receives both writers; all of them are passed by ref.
                LogWriter log = new LogWriter(true, SCANNERTYPE, LOGNAME, SECUREAPPNAME);

                hostlog.Trace("REMOTE - CalnoDor - Constructor");
                IScannerDevice scannerdevice = new SimplicityDevice(ref log);
                _scannerManager = new WelleNex(ref hostlog, ref log, ref scannerdevice);
            }
            catch (Exception Ex)
            {
                // Traced, then passed on: without its manager the object cannot serve a call.
                hostlog.Trace("REMOTE - CalnoDor - Constructor - Exception: " + Ex.Message);
                throw;
            }
            finally
            {
                // This runs whether construction succeeded or threw, so the trace is written in
                // both cases.
                hostlog.LogTrace(150);
            }
        }
        #endregion

        #region Private Variables

        const string SCANNERTYPE = "CalnoDor";
        const string LOGNAME = "QuaroroCorp";
        const string SECUREAPPNAME = "736SimUsbScanner";
        /// <summary>
        /// This field stays null only if the constructor throws, and then the exception propagates
        /// and no instance is handed out to receive calls.
        /// </summary>
        WelleNex _scannerManager = null;
        #endregion

        #region Private Properties
        #endregion

        #region Public Properties
        #endregion

        #region Public Methods

        /// <summary>
        /// Lifecycle calls act only for the exact id "DralaBexProxy"; a null id throws on
        /// Equals.
        /// </summary>
        public Boolean Startup(String id)
        {
            return id.Equals("DralaBexProxy");
        }

        public void Suspend(String id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                // This only sets the manager's flag; Resume clears it behind the same id check.
                _scannerManager.Suspend = true;
            }
        }

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the lease manager does not drop
        /// this object while the host runs.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        public String ClaimScanner(String userid, ScannerType scannertype)
        {
            return _scannerManager.Claim(userid);
        }

        public String ClaimScanner(String userid)
        {
            return _scannerManager.Claim(userid);
        }
        public String SetBaselineOperationXml(String userid, String baselineoperationxml)
        {
            return _scannerManager.SetBaselineOperationXml(userid, baselineoperationxml);
        }

        public String ReleaseScanner(String userid)
        {
            return _scannerManager.Release(userid);
        }

        public String StartOperation(String userid, StartType starttype, String startoperationxml)
        {
            return _scannerManager.StartOperation(userid, starttype, startoperationxml);
        }

        public String StartOperation(String userid, Int32 starttype, String startoperationxml)
        {
            // An enum cast does no range check, so 99 becomes (StartType)99 and reaches the
            // manager as it is.
            return _scannerManager.StartOperation(userid, (StartType)starttype, startoperationxml);
        }

        public String CompleteOperation(String userid, CompleteType completetype, String completeoperationxml)
        {
            return _scannerManager.CompleteOperation(userid, completetype, completeoperationxml);
        }

        public String CompleteOperation(String userid, Int32 completetype, String completeoperationxml)
        {
            // As with StartOperation, the integer is cast unchecked into CompleteType.
            return _scannerManager.CompleteOperation(userid, (CompleteType)completetype, completeoperationxml);
        }

        public String GetScannerXml(String userid)
        {
            return _scannerManager.GetScannerXml(userid);
        }

        public String GetOperationXml(String userid)
        {
            return _scannerManager.GetOperationXml(userid);
        }

        public String GetResponseXml(String userid, Boolean wait)
        {
            // The wait flag is passed through unchanged, so the manager decides whether this call
            // blocks.
            return _scannerManager.GetResponseXml(userid, wait);
        }
        public String GetState(String userid)
        {
            return _scannerManager.GetState(userid);
        }
        public String GetSciVersion()
        {
            return String.Empty;
        }

        public void Resume(String id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                _scannerManager.Suspend = false;
            }
        }

        public Boolean Shutdown(String id)
        {
            if (id.Equals("DralaBexProxy"))
            {
                // True is returned only after the manager's Shutdown returns; any other id leaves
                // the manager untouched and yields false.
                _scannerManager.Shutdown();

                return true;
            }

            return false;
        }

        #endregion

        #region Private Worker Methods
        #endregion
    }
}
