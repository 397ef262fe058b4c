using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using QUARORO.Scanner;

namespace QUARORO.Stubs
{
    /// <summary>
    /// Stand-in for a network scanner, for running the project without one. A network scanner
    /// runs the scanner interface on its own box; this serves it over HTTPS at /SCI/7.0/sci.esp,
    /// where ScannerHttp posts, from a CalnoDor (the simulator device) in its own process. Each
    /// form field Function names the CalnoDor call, and the call's text is the answer.
    /// Usage: mono NetworkScanner.exe &lt;port&gt; &lt;certificate.pfx&gt; (listens on 127.0.0.1 only).
    /// </summary>
    public static class NetworkScanner
    {
        const string ProxyId = "DralaBexProxy";
        static CalnoDor _scanner;
        static X509Certificate2 _certificate;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono NetworkScanner.exe <port> <certificate.pfx>");
                return 1;
            }
            _certificate = new X509Certificate2(args[1], string.Empty);
            _scanner = new CalnoDor();
            _scanner.Startup(ProxyId);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One request per connection, as ScannerHttp sends it; the answer closes the connection.
        /// </summary>
        static void Serve(TcpClient client)
        {
            try
            {
                using (var stream = new SslStream(client.GetStream()))
                {
                    stream.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    ReadLine(stream);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    {
                        var colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    var body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                    {
                        n = stream.Read(body, read, body.Length - read);
                        if (n == 0) throw new EndOfStreamException();
                    }
                    var fields = new Dictionary<string, string>();
                    foreach (var pair in Encoding.ASCII.GetString(body).Split('&'))
                    {
                        var equals = pair.IndexOf('=');
                        if (equals > 0) fields[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                    }
                    var answer = Call(Field(fields, "Function"), Field(fields, "UserId"), Field(fields, "Parameter"), Field(fields, "Data"));
                    var text = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                    Write(stream, (answer == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(text, 0, text.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("NetworkScanner: " + e.Message);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// The same-named call on the device; null for a function it does not have.
        /// </summary>
        static string Call(string function, string userId, string parameter, string data)
        {
            switch (function)
            {
                case "ClaimScanner": return _scanner.ClaimScanner(userId);
                case "ReleaseScanner": return _scanner.ReleaseScanner(userId);
                case "StartOperation": return _scanner.StartOperation(userId, int.Parse(parameter), data);
                case "CompleteOperation": return _scanner.CompleteOperation(userId, int.Parse(parameter), data);
                case "GetScannerXml": return _scanner.GetScannerXml(userId);
                case "GetOperationXml": return _scanner.GetOperationXml(userId);
                // The wait flag is not sent: the device answers at once with what it has, and
                // the client polls.
                case "GetResponseXml": return _scanner.GetResponseXml(userId, false);
                case "GetState": return _scanner.GetState(userId);
                case "SetBaselineOperationXml": return _scanner.SetBaselineOperationXml(userId, data);
                default: return null;
            }
        }

        static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
