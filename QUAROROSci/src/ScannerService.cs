using System;
using System.Runtime.Remoting;

namespace QUARORO.Sci
{
    class ScannerService : IDralaBex
    {
        readonly int _tcpPortNumber = 8084;
        /// <summary>
        /// Remoting proxy; null before a claim and after a claim that threw.
        /// </summary>
        private INorriTra _norriTra = null;

        public string ClaimScanner(string userid, ScannerType scannertype)
        {
            var response = "No Service";
            if (!SetupQuaroroScanner(scannertype.ToString())) return response;
            try
            {
                // Activator.GetObject does not contact the server, so an absent service shows up
                // here, as an exception on the first real call.
                response = _norriTra.ClaimScanner(userid);
            }
            catch
            {
                // The response stays "No Service", which lets CDralaBex fall through to the next
                // backend. Later calls on this instance also return "No Service".
                _norriTra = null;
            }
            return response;
        }

        public string ReleaseScanner(string userid)
        {
            if (_norriTra == null) return "No Service";
            // Remoting exceptions are not caught from here on. They reach the COM caller, and
            // CDralaBex still releases its lock in finally.
            return _norriTra.ReleaseScanner(userid);
        }

        public string GetState(string userid)
        {
            if (_norriTra == null) return "No Service";
            return _norriTra.GetState(userid);
        }

        public string GetOperationXml(string userid)
        {
            if (_norriTra == null) return "No Service";
            return _norriTra.GetOperationXml(userid);
        }

        public string GetScannerXml(string userid)
        {
            if (_norriTra == null) return "No Service";
            return _norriTra.GetScannerXml(userid);
        }

        public string GetResponseXml(string userid, bool wait)
        {
            if (_norriTra == null) return "No Service"; 
            return _norriTra.GetResponseXml(userid, wait);
        }

        public string SetBaselineOperationXml(string userid, string baselineoperationxml)
        {
            if (_norriTra == null) return "No Service";
            return _norriTra.SetBaselineOperationXml(userid, baselineoperationxml);
        }
 
        public string StartOperation(string userid, StartType cmdstarttype, string startoperationxml)
        {
            var response = "No Service";
            if (_norriTra == null) return response;
            // The remote interface takes the start type as an int, so the enum is passed as its
            // integer value.
            response = _norriTra.StartOperation(userid, (int)cmdstarttype, startoperationxml);
            return response;

        }

        public string CompleteOperation(string userid, CompleteType completetype, string completeoperationxml)
        {
            var response = "No Service";
            if (_norriTra == null) return response;
            response = _norriTra.CompleteOperation(userid, (int) completetype, completeoperationxml);
            return response;
        }

        public string GetSciVersion()
        {
            return ((int)SciVersion.Major).ToString() + "." + ((int)SciVersion.Minor).ToString() + "." + ((int)SciVersion.Maintenance).ToString() + "." + ((int)SciVersion.Build).ToString();
        }
        private bool SetupQuaroroScanner(string scanner)
        {
            try
            {
                _norriTra = (INorriTra)Activator.GetObject(typeof(INorriTra), "tcp://localhost:" + _tcpPortNumber + "/" + scanner);
                // A null proxy counts as failure, so ClaimScanner answers "No Service".
                if (_norriTra == null) return false;
                return true;

            }
            catch 
            {
                // Any exception while building the proxy also ends as "No Service".
                return false;
            } 
        }
 
	}
}
