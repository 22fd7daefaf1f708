using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IBM.iDoctor.Tests
{
    /// <summary>
    /// The stand-ins of stubs/ on 127.0.0.1, serving a folder laid out like the IBM i:
    /// FTP, explicit and implicit TLS FTP, http and https.
    /// </summary>
    public class StandIns : IDisposable
    {
        public const string User = "QSECOFR";
        public const string Password = "secret";

        /// <summary>
        /// Root is found by climbing up from the build output to the first folder that contains
        /// stubs. Certificate is read relative to Root.
        /// </summary>
        public static readonly string Root = findRoot(AppContext.BaseDirectory);
        public static readonly string Certificate = Path.Combine(Root, "tests", "data", "localhost.pem");

        /// <summary>
        /// Folder plays the server's file system and Local the client's. Each instance gets its own
        /// new temporary directories.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("ibmi").FullName;
        public readonly string Local = Directory.CreateTempSubdirectory("local").FullName;
        public readonly int FtpPort, SSLFtpPort, ImplicitFtpPort, HttpPort, HttpsPort;

        private readonly List<Process> processes_ = new List<Process>();

        public StandIns()
        {
            // The library and home folders are created before any server starts, since tests write
            // into them directly through remote().
            Directory.CreateDirectory(Path.Combine(Folder, "QSYS.LIB", "MYLIB.LIB"));
            Directory.CreateDirectory(Path.Combine(Folder, "home"));

            FtpPort = startFtpServer();
            SSLFtpPort = startFtpServer("--cert", Certificate);
            ImplicitFtpPort = startFtpServer("--cert", Certificate, "--implicit");
            HttpPort = startWebServer();
            HttpsPort = startWebServer("--cert", Certificate);
        }

        public int startFtpServer(params string[] options)
        {
            int port = freePort();
            // The collection expression places the extra options after the folder, port, user and
            // password.
            start(Path.Combine(Root, "stubs", "ibmi_ftp_server.py"), port, [Folder, port.ToString(), User, Password, .. options]);
            return port;
        }

        public int startWebServer(params string[] options)
        {
            int port = freePort();
            start(Path.Combine(Root, "stubs", "web_server.py"), port, [Folder, port.ToString(), .. options]);
            return port;
        }

        /// <summary>
        /// Starts a server and waits until it takes connections on its port.
        /// </summary>
        public void start(string program, int port, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, args);
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            // Output and error are redirected and drained asynchronously so that a busy server
            // never blocks on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes_.Add(process);

            // Polls up to 100 times, 100 ms apart, for about ten seconds in all. The exception
            // filter lets the SocketException through once tries reaches 100 or the process has
            // exited, so a server that dies or never listens fails the fixture instead of hanging.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    // A successful connect returns at once, and using closes the probe client.
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (tries < 100 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int freePort()
        {
            // Binding port 0 lets the system choose a free loopback port. The listener is stopped
            // so that the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string remote(string path)
        {
            // Leading slashes are trimmed because Path.Combine would discard Folder for a rooted
            // second path. For example, remote("/home/x") gives Folder/home/x.
            return Path.Combine(Folder, path.TrimStart('/'));
        }

        public string local(string name)
        {
            return Path.Combine(Local, name);
        }

        public void Dispose()
        {
            foreach (Process process in processes_)
            {
                // Kill(true) ends each process together with its children, and WaitForExit waits
                // until it has gone.
                process.Kill(true);
                process.WaitForExit();
            }
        }

        private static string findRoot(string dir)
        {
            // Climbs one directory per step. TrimEnd('/') removes the trailing slash of
            // AppContext.BaseDirectory, so GetDirectoryName moves up a level instead of only
            // dropping the slash.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
