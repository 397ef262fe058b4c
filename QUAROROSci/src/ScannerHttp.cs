/*
 * Sends each scanner call as a form-encoded HTTPS POST to one device endpoint and returns the
 * response body as the result. Every call builds the same four fields, Function, UserId, Parameter
 * and Data, with the user id and any XML percent-escaped, and hands them to Post. Post turns any
 * failure into "No Service", the same answer ScannerService gives when its remoting backend is
 * absent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace QUARORO.Sci
{
    class ScannerHttp : IDralaBex
    {
        string _url = string.Empty;

        public ScannerHttp(string host)
        {
            // The host string is inserted as given, so it may carry a port, e.g. "scanner01:8443".
            _url = "https://" + host + "/SCI/7.0/sci.esp";
        }

        public string GetSciVersion()
        {
            return ((int)SciVersion.Major).ToString() + "." + ((int)SciVersion.Minor).ToString() + "." + ((int)SciVersion.Maintenance).ToString() + "." + ((int)SciVersion.Build).ToString();
        }
        
        public string ClaimScanner(string userid, ScannerType scannertype)
        {
            // The scanner type is not sent, because the host already chose the device, and
            // Parameter is 0.
            return Post("Function=ClaimScanner&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string ReleaseScanner(string userid)
        {
            return Post("Function=ReleaseScanner&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string StartOperation(string userid, StartType starttype, string startoperationxml)
        {
            var data = Uri.EscapeDataString(startoperationxml);
            // Parameter carries the enum's integer value. The XML is escaped so characters such as
            // & and = stay inside Data; for example, "a&b=c" becomes "a%26b%3Dc".
            return Post("Function=StartOperation&UserId=" + EscapeField(userid) + "&Parameter=" + (int)starttype + "&Data=" + data);
        }

        public string CompleteOperation(string userid, CompleteType completetype, string completeoperationxml)
        {
            var data = Uri.EscapeDataString(completeoperationxml);
            return Post("Function=CompleteOperation&UserId=" + EscapeField(userid) + "&Parameter=" + (int)completetype + "&Data=" + data);
        }

        public string GetScannerXml(string userid)
        {
            return Post("Function=GetScannerXml&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string GetOperationXml(string userid)
        {
            return Post("Function=GetOperationXml&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string GetResponseXml(string userid, bool wait)
        {
            return Post("Function=GetResponseXml&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string GetState(string userid)
        {
            return Post("Function=GetState&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=");
        }

        public string SetBaselineOperationXml(string userid, string baselineOperationXml)
        {
            var data = Uri.EscapeDataString(baselineOperationXml);
            return Post("Function=SetBaselineOperationXml&UserId=" + EscapeField(userid) + "&Parameter=" + 0 + "&Data=" + data);
        }

        /// <summary>
        /// Null becomes an empty field. Escaping keeps a user id such as "teller@scanner01" inside
        /// one field as "teller%40scanner01".
        /// </summary>
        private static string EscapeField(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private string Post(string formData)
        {
            string result = string.Empty;
            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(_url);
                // ASCII is enough because every field is either percent-escaped, a fixed ASCII
                // name or an integer.
                var byteArray = Encoding.ASCII.GetBytes(formData);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be set before the request stream is opened, and it matches
                // the bytes written next.
                httpRequest.ContentLength = byteArray.Length;
                using (var dataStream = httpRequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
                // GetResponse throws a WebException for error HTTP statuses as well as for
                // connection and TLS failures, so those cases also end in "No Service".
                var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = reader.ReadToEnd(); 
                }            
            }
            catch
            {
                // Any failure at any step gives "No Service". The exception is dropped, so a
                // device that answers with an error status can't be told apart from one that is
                // unreachable.
                result = "No Service";
            }
            return result;
        }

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
