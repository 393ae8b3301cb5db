using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LormeDor.Front.PelriRen.Tests
{
    /// <summary>
    /// A real FTP server for the tests: Debian's python3-pyftpdlib on 127.0.0.1 on a free port, with a
    /// fresh root folder that holds basa/ and a folder named after the default Warehouse, "9".
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public const string User = "cashdesk";
        public const string Password = "secret";

        private readonly Process process;

        public FtpServer()
        {
            Directory.CreateDirectory(Path.Combine(Root, "basa"));
            Directory.CreateDirectory(Path.Combine(Root, "9"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Debian's own python3, the one that has the module.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {Port} -d \"{Root}\" -w -u {User} -P {Password}") { UseShellExecute = false });
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "PelriRenFtp" + Guid.NewGuid().ToString("N"));

        public int Port { get; }

        public string GuestListPath => Path.Combine(Root, "basa", "out.csv");

        public void WriteGuestList(string rows) => File.WriteAllText(GuestListPath, rows, Encoding.GetEncoding(1252));

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
