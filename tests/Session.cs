using System;
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// One client's claim of a scanner through CDralaBex, released at the end of a test. A new
    /// user per session starts each test with an empty response queue and an acknowledged error.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly CDralaBex Sci = new CDralaBex();
        public readonly string User;

        public Session(ScannerType scannerType, string user = null)
        {
            User = user ?? "teller" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.Equal("Success", Sci.ClaimScanner(User, scannerType));
            if (Sci.GetState(User) == "Error") Sci.CompleteOperation(User, CompleteType.ErrorAck, "");
            while (Sci.GetResponseXml(User, false).Length > 0) { }
        }

        public string OperationXml(Action<StartOperationDetail> change)
        {
            var detail = (StartOperationDetail)SolveVik.DeserializeObject(Sci.GetOperationXml(User), typeof(StartOperationDetail));
            // The baseline follows the device's last setup (SciUtility's cleaning turns images and
            // MICR off), so the scans ask for both.
            detail.Image.Enabled = true;
            detail.Image.Surfaces = "Both";
            detail.Micr.Enabled = true;
            detail.Micr.Font = "E13b";
            if (change != null) change(detail);
            return SolveVik.SerializeObject(detail);
        }

        public string Start(StartType startType, Action<StartOperationDetail> change = null)
        {
            return Sci.StartOperation(User, startType, OperationXml(change));
        }

        /// <summary>
        /// Starts an operation and returns its first response.
        /// </summary>
        public ResponseData Run(StartType startType, Action<StartOperationDetail> change = null)
        {
            Assert.Equal("Success", Start(startType, change));
            return Next();
        }

        /// <summary>
        /// The next response; a network scanner answers at once, so it is polled.
        /// </summary>
        public ResponseData Next()
        {
            var deadline = DateTime.Now.AddSeconds(30);
            var xml = Sci.GetResponseXml(User, true);
            while (xml.Length == 0 && DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(100);
                xml = Sci.GetResponseXml(User, true);
            }
            Assert.StartsWith("<?xml", xml);
            return (ResponseData)SolveVik.DeserializeObject(xml, typeof(ResponseData));
        }

        public ScannerDetail Scanner()
        {
            return (ScannerDetail)SolveVik.DeserializeObject(Sci.GetScannerXml(User), typeof(ScannerDetail));
        }

        public string Complete(CompleteType completeType, string details = "")
        {
            return Sci.CompleteOperation(User, completeType, details);
        }

        public void Dispose()
        {
            Sci.ReleaseScanner(User);
        }

        /// <summary>
        /// The numbers of the response's exceptions, e.g. "0x2030".
        /// </summary>
        public static string Numbers(ResponseData response)
        {
            return response.Exception == null ? "" : string.Join(",", Array.ConvertAll(response.Exception, e => e.Number));
        }
    }
}
