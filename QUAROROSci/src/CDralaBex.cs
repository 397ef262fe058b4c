/*
 * Claims one scanner backend for a user over COM and forwards every later scanner call to it. A
 * claim either opens a local remoting service for a named scanner type or posts to a network
 * device over HTTPS. The backend it creates is kept per instance in _quaroroScanner. Forwarding
 * calls made before any claim, or after a failed network claim, return "Not Claimed". All calls
 * but the four lifecycle methods run under one process-wide mutex, so callers on any instance are
 * served one at a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace QUARORO.Sci
{
    [Guid("8F0B9AFD-3C30-3322-A7D9-3563751C3403"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CDralaBex : IDralaBex
    {
        /// <summary>
        /// Static, so this one lock covers every instance in the process. A Mutex belongs to the
        /// thread that waited on it, so each method waits and releases on the same thread.
        /// </summary>
        private static readonly Mutex _mutex = new Mutex();
        /// <summary>
        /// Backend chosen by the latest claim, a ScannerService or a ScannerHttp; null until then.
        /// </summary>
        private IDralaBex _quaroroScanner;

        public CDralaBex()
        {
        }

        public string ClaimScanner(string userId, ScannerType scannerType)
        {
            try
            {
                _mutex.WaitOne();

                var response = "Not Implemented";
                switch (scannerType)
                {
                    // The order is the CalnoDor service, then the SolteTec service, then the
                    // network device. A "No Service" answer from CalnoDor skips SolteTec, while
                    // any other failed CalnoDor answer tries SolteTec first. For example, CalnoDor
                    // answering "No Service" and the device answering "Success" returns "Success"
                    // with the ScannerHttp stored.
                    case ScannerType.AnyScanner:
                        response = ClaimServiceScanner(userId, ScannerType.CalnoDor);
                        if (response.Equals("Success")) break;
                        if (!response.Equals("No Service"))
                        {
                            response = ClaimServiceScanner(userId, ScannerType.SolteTec);
                            if (response.Equals("Success")) break;
                        }
                        response = ClaimHttpScanner(userId);
                        break;
                    // Every type other than QuaroroNetworkScanner, including CalnoDor or SolteTec
                    // asked for directly, goes to the remoting service of that name.
                    default:
                        if (scannerType == ScannerType.QuaroroNetworkScanner)
                        {
                            response = ClaimHttpScanner(userId);
                        }
                        else
                        {
                            response = ClaimServiceScanner(userId, scannerType);
                        }
                        break;
                }
                return response;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The new ScannerService is stored before it claims, so it stays even when the claim
        /// fails; later forwarding calls then get "No Service" rather than "Not Claimed".
        /// </summary>
        private string ClaimServiceScanner(string userId, ScannerType scannerType)
        {
            _quaroroScanner = new ScannerService();
            return _quaroroScanner.ClaimScanner(userId, scannerType);
        }
        private string ClaimHttpScanner(string userid)
        {
            // A user id of the form "name@host" chooses the device host: the host is everything
            // after the first "@". For example, "teller@scanner01" gives "scanner01". Without an
            // "@" the default host is used: the setting QUARORO_NETWORK_SCANNER (an environment
            // variable, host or host:port) where it is set, else a fixed address. The device still
            // receives the whole id, including the host part.
            var index = userid.IndexOf("@");
            var host = Environment.GetEnvironmentVariable("QUARORO_NETWORK_SCANNER") ?? "192.168.253.1";
            if (index > -1)
            {
                host = userid.Substring(index + 1);
            }
            _quaroroScanner = new ScannerHttp(host);
            var response = _quaroroScanner.ClaimScanner(userid, ScannerType.QuaroroNetworkScanner);
            // Clearing here also drops a service backend left by the earlier AnyScanner attempts,
            // so an AnyScanner claim that fails everywhere leaves "Not Claimed".
            if (!response.Equals("Success")) _quaroroScanner = null;
            return response;
        }

        /// <summary>
        /// Release only forwards the call; the backend stays stored, so later calls still reach it
        /// until the next claim replaces it.
        /// </summary>
        public string ReleaseScanner(string userId)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.ReleaseScanner(userId);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string CompleteOperation(string userId, CompleteType completeType, string completeXml)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.CompleteOperation(userId, completeType, completeXml);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string StartOperation(string userId, StartType startType, string operationXml)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.StartOperation(userId, startType, operationXml);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string GetResponseXml(string userId, bool wait)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                // The lock is held for the whole backend call, so a slow reply, including any wait
                // the backend does, delays every other caller in the process.
                return _quaroroScanner.GetResponseXml(userId, wait);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string GetState(string userId)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.GetState(userId);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string GetOperationXml(string userId)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.GetOperationXml(userId);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string GetScannerXml(string userId)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.GetScannerXml(userId);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string GetSciVersion()
        {
            try
            {
                _mutex.WaitOne();

                return ((int)SciVersion.Major).ToString() + "." + ((int)SciVersion.Minor).ToString() + "." + ((int)SciVersion.Maintenance).ToString() + "." + ((int)SciVersion.Build).ToString();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public string SetBaselineOperationXml(string userId, string baselineOperationXml)
        {
            try
            {
                _mutex.WaitOne();

                if (_quaroroScanner == null) return "Not Claimed";

                return _quaroroScanner.SetBaselineOperationXml(userId, baselineOperationXml);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The lifecycle methods take no lock and touch no backend; Startup and Shutdown always
        /// return true.
        /// </summary>
        public bool Startup(string id)
        {
            return true;
        }
        public bool Shutdown(string id)
        {
            return true;
        }
        public void Suspend(string id)
        {

        }
        public void Resume(string id)
        {

        }
    }

}
