using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using QUARORO.Scanner;
using QUARORO.Sci;

namespace QUARORO.Service
{
    /// <summary>
    /// The scanner service. Each device front end is served over remoting at
    /// tcp://localhost:8084/&lt;ScannerType name&gt;, where ScannerService looks for it, and the
    /// service's start, pause, continue and stop are passed on to it.
    /// </summary>
    public class NorriTra : ServiceBase
    {
        const int TcpPortNumber = 8084;
        const string ProxyId = "DralaBexProxy";
        INorriTra[] _scanners = new INorriTra[0];

        public NorriTra()
        {
            ServiceName = "NorriTra";
            CanPauseAndContinue = true;
        }

        static void Main()
        {
            ServiceBase.Run(new NorriTra());
        }

        protected override void OnStart(string[] args)
        {
            ChannelServices.RegisterChannel(new TcpChannel(TcpPortNumber), false);
            var calnoDor = new CalnoDor();
            RemotingServices.Marshal(calnoDor, ScannerType.CalnoDor.ToString());
            var solteTec = new SolteTec();
            RemotingServices.Marshal(solteTec, ScannerType.SolteTec.ToString());
            _scanners = new INorriTra[] { calnoDor, solteTec };
            foreach (var scanner in _scanners) scanner.Startup(ProxyId);
        }

        protected override void OnStop()
        {
            foreach (var scanner in _scanners) scanner.Shutdown(ProxyId);
        }

        protected override void OnPause()
        {
            foreach (var scanner in _scanners) scanner.Suspend(ProxyId);
        }

        protected override void OnContinue()
        {
            foreach (var scanner in _scanners) scanner.Resume(ProxyId);
        }
    }
}
