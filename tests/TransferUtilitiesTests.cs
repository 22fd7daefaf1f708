/*
 * Calls the static TransferUtilities entry points in-process against the shared StandIns servers,
 * checking their integer return codes and the bytes that arrive at the other end. The METHOD_
 * constants choose plain or TLS FTP, and server() turns that choice into a host:port string.
 * Beyond plain transfers, the tests cover ASCII against binary line ends, save files in library
 * QSYS, and how login, missing-file, library, connection, argument and certificate failures map to
 * RC_ codes. They also cover the URL-based doTransfer over ftp, http, https and an HTTP proxy, and
 * the log file it writes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IBM.iDoctor.Transfer;
using Xunit;
using static IBM.iDoctor.Tests.StandIns;
using static IBM.iDoctor.Transfer.TransferUtilities;

namespace IBM.iDoctor.Tests
{
    /// <summary>
    /// TransferUtilities as its callers use it, against the stand-in IBM i.
    /// </summary>
    [Collection("stand-ins")]
    public class TransferUtilitiesTests
    {
        private readonly StandIns ibmi_;

        public TransferUtilitiesTests(StandIns ibmi)
        {
            ibmi_ = ibmi;
        }

        private string server(int method)
        {
            // Only METHOD_SSLFTP selects the explicit TLS server. Every other method value,
            // invalid ones included, gets the plain FTP port.
            return "127.0.0.1:" + (method == METHOD_SSLFTP ? ibmi_.SSLFtpPort : ibmi_.FtpPort);
        }

        [Theory]
        [InlineData(METHOD_FTP)]
        [InlineData(METHOD_SSLFTP)]
        public void receiveIFSFile_downloads_an_IFS_file(int method)
        {
            // 30000 random bytes must come back unchanged from a binary transfer. The method
            // number in the file names keeps the two theory cases apart.
            byte[] data = RandomNumberGenerator.GetBytes(30000);
            File.WriteAllBytes(ibmi_.remote("home/recv" + method + ".bin"), data);
            string local = ibmi_.local("recv" + method + ".bin");

            // true selects binary mode, and the remote path is absolute.
            Assert.Equal(RC_SUCCESS, receiveIFSFile(method, true, server(method), User, Password, "/home/recv" + method + ".bin", local));
            Assert.Equal(data, File.ReadAllBytes(local));
        }

        [Theory]
        [InlineData(METHOD_FTP)]
        [InlineData(METHOD_SSLFTP)]
        public void sendIFSFile_uploads_an_IFS_file(int method)
        {
            byte[] data = RandomNumberGenerator.GetBytes(30000);
            string local = ibmi_.local("send" + method + ".bin");
            File.WriteAllBytes(local, data);

            // This remote path has no leading slash, yet the assertion finds the file under home
            // in Folder.
            Assert.Equal(RC_SUCCESS, sendIFSFile(method, true, server(method), User, Password, "home/send" + method + ".bin", local));
            Assert.Equal(data, File.ReadAllBytes(ibmi_.remote("home/send" + method + ".bin")));
        }

        [Theory]
        [InlineData(METHOD_FTP)]
        [InlineData(METHOD_SSLFTP)]
        public void receiveSaveFile_downloads_a_save_file(int method)
        {
            byte[] data = RandomNumberGenerator.GetBytes(30000);
            File.WriteAllBytes(ibmi_.remote("QSYS.LIB/MYLIB.LIB/RECV" + method + ".SAVF"), data);
            string local = ibmi_.local("recv" + method + ".savf");

            // Library and save file are given in lower case here and in upper case in
            // sendSaveFile. In both cases the file is found at QSYS.LIB/MYLIB.LIB/<NAME>.SAVF in
            // upper case.
            Assert.Equal(RC_SUCCESS, receiveSaveFile(method, server(method), User, Password, "mylib", "recv" + method, local));
            Assert.Equal(data, File.ReadAllBytes(local));
        }

        [Theory]
        [InlineData(METHOD_FTP)]
        [InlineData(METHOD_SSLFTP)]
        public void sendSaveFile_uploads_a_save_file(int method)
        {
            byte[] data = RandomNumberGenerator.GetBytes(30000);
            string local = ibmi_.local("send" + method + ".savf");
            File.WriteAllBytes(local, data);

            Assert.Equal(RC_SUCCESS, sendSaveFile(method, server(method), User, Password, "MYLIB", "SEND" + method, local));
            Assert.Equal(data, File.ReadAllBytes(ibmi_.remote("QSYS.LIB/MYLIB.LIB/SEND" + method + ".SAVF")));
        }

        [Fact]
        public void Ascii_mode_converts_line_ends_and_binary_mode_keeps_them()
        {
            // The stand-in, as a server on Unix, keeps its text with LF line ends.
            File.WriteAllText(ibmi_.remote("home/text.txt"), "one\ntwo\n");
            string local = ibmi_.local("text.txt");

            // false selects ASCII mode, so the server's LF text arrives with CRLF line ends.
            Assert.Equal(RC_SUCCESS, receiveIFSFile(METHOD_FTP, false, server(METHOD_FTP), User, Password, "/home/text.txt", local));
            Assert.Equal("one\r\ntwo\r\n", File.ReadAllText(local));
            // Uploading the CRLF copy in ASCII mode turns it back into LF on the server.
            Assert.Equal(RC_SUCCESS, sendIFSFile(METHOD_FTP, false, server(METHOD_FTP), User, Password, "/home/ascii.txt", local));
            Assert.Equal("one\ntwo\n", File.ReadAllText(ibmi_.remote("home/ascii.txt")));

            // Binary mode sends the CRLF bytes as they are.
            Assert.Equal(RC_SUCCESS, sendIFSFile(METHOD_FTP, true, server(METHOD_FTP), User, Password, "/home/binary.txt", local));
            Assert.Equal("one\r\ntwo\r\n", File.ReadAllText(ibmi_.remote("home/binary.txt")));
        }

        [Fact]
        public void Library_QSYS_holds_its_save_files_at_the_top_of_QSYS_LIB()
        {
            string local = ibmi_.local("top.savf");
            File.WriteAllText(local, "save file in QSYS");

            // For library QSYS the file goes to QSYS.LIB/TOPSAVF.SAVF instead of a nested QSYS.LIB
            // folder, with the lower-case names upper-cased.
            Assert.Equal(RC_SUCCESS, sendSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, "qsys", "topsavf", local));
            Assert.Equal("save file in QSYS", File.ReadAllText(ibmi_.remote("QSYS.LIB/TOPSAVF.SAVF")));
            Assert.Equal(RC_SUCCESS, receiveSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, "QSYS", "TOPSAVF", ibmi_.local("back.savf")));
            Assert.Equal("save file in QSYS", File.ReadAllText(ibmi_.local("back.savf")));
        }

        [Fact]
        public void Failures_on_the_IBM_i_map_to_their_codes()
        {
            string local = ibmi_.local("failures.savf");
            File.WriteAllText(local, "save file");

            // Each call triggers one failure. The causes are a wrong password over plain and TLS
            // FTP, a missing IFS file, a missing save file, a library with no folder, a local file
            // that does not exist, and a port where nothing listens because freePort released it
            // before the call.
            Assert.Equal(RC_BAD_LOGIN, receiveIFSFile(METHOD_FTP, true, server(METHOD_FTP), User, "wrong", "/home/none.txt", local));
            Assert.Equal(RC_BAD_LOGIN, sendSaveFile(METHOD_SSLFTP, server(METHOD_SSLFTP), User, "wrong", "MYLIB", "FAILURES", local));
            Assert.Equal(RC_REMOTEFILE_NOT_FOUND, receiveIFSFile(METHOD_FTP, true, server(METHOD_FTP), User, Password, "/home/none.txt", local));
            Assert.Equal(RC_REMOTEFILE_NOT_FOUND, receiveSaveFile(METHOD_SSLFTP, server(METHOD_SSLFTP), User, Password, "MYLIB", "NONE", local));
            Assert.Equal(RC_LIBRARY_NOT_FOUND, sendSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, "NOLIB", "FAILURES", local));
            Assert.Equal(RC_LOCALFILE_NOT_FOUND, sendIFSFile(METHOD_FTP, true, server(METHOD_FTP), User, Password, "/home/none.txt", ibmi_.local("none.txt")));
            Assert.Equal(RC_NO_CONNECTION, receiveIFSFile(METHOD_FTP, true, "127.0.0.1:" + freePort(), User, Password, "/home/none.txt", local));
        }

        [Fact]
        public void Missing_invalid_and_unknown_arguments_are_refused()
        {
            string local = ibmi_.local("arguments.savf");
            File.WriteAllText(local, "save file");

            // A null user or library gives RC_ARG_MISSING. An empty remote path, an
            // eleven-character save file or library name, or a method of 3 or 0 gives
            // RC_ARG_INVALID.
            Assert.Equal(RC_ARG_MISSING, receiveIFSFile(METHOD_FTP, true, server(METHOD_FTP), null, Password, "/home/x.txt", local));
            Assert.Equal(RC_ARG_MISSING, sendSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, null, "ARGUMENTS", local));
            Assert.Equal(RC_ARG_INVALID, sendIFSFile(METHOD_FTP, true, server(METHOD_FTP), User, Password, "", local));
            Assert.Equal(RC_ARG_INVALID, receiveSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, "MYLIB", "ELEVENCHARS", local));
            Assert.Equal(RC_ARG_INVALID, sendSaveFile(METHOD_FTP, server(METHOD_FTP), User, Password, "ELEVENCHARS", "ARGUMENTS", local));
            Assert.Equal(RC_ARG_INVALID, receiveIFSFile(3, true, server(METHOD_FTP), User, Password, "/home/x.txt", local));
            Assert.Equal(RC_ARG_INVALID, sendSaveFile(0, server(METHOD_FTP), User, Password, "MYLIB", "ARGUMENTS", local));
        }

        [Fact]
        public void An_untrusted_certificate_is_an_SSL_error()
        {
            string pem = ibmi_.local("untrusted.pem");
            using (ECDsa key = ECDsa.Create())
            {
                CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                    File.WriteAllText(pem, certificate.ExportCertificatePem() + "\n" + key.ExportPkcs8PrivateKeyPem());
            }
            // This extra server is recorded by start, so Dispose ends it along with the others.
            int port = ibmi_.startFtpServer("--cert", pem);
            File.WriteAllText(ibmi_.remote("home/secret.txt"), "not for an untrusted server");

            // The method-based call and the URL-based call must both refuse this server with
            // RC_SSL_ERROR, while the same calls against SSLFtpPort succeed in the other tests.
            Assert.Equal(RC_SSL_ERROR, receiveIFSFile(METHOD_SSLFTP, true, "127.0.0.1:" + port, User, Password, "/home/secret.txt", ibmi_.local("secret.txt")));
            Assert.Equal(RC_SSL_ERROR, doTransfer("ftp://127.0.0.1:" + port + "/home/secret.txt", ibmi_.local("secret.txt"), "", User, Password, SSL: true));
        }

        [Fact]
        public void doTransfer_moves_a_file_over_ftp_with_and_without_SSL()
        {
            File.WriteAllText(ibmi_.remote("home/url.txt"), "fetched by URL");
            string local = ibmi_.local("url.txt");

            // SSL: true turns on TLS for the ftp URL. The empty third argument is the log-file
            // argument, which the logging test fills in.
            Assert.Equal(RC_SUCCESS, doTransfer("ftp://127.0.0.1:" + ibmi_.SSLFtpPort + "/home/url.txt", local, "", User, Password, SSL: true));
            Assert.Equal("fetched by URL", File.ReadAllText(local));
            // Download: false uploads the file just fetched, and Passive: false uses an active
            // data connection.
            Assert.Equal(RC_SUCCESS, doTransfer("ftp://127.0.0.1:" + ibmi_.FtpPort + "/home/url-active.txt", local, "", User, Password, Download: false, Passive: false));
            Assert.Equal("fetched by URL", File.ReadAllText(ibmi_.remote("home/url-active.txt")));
        }

        [Fact]
        public void doTransfer_gets_and_puts_over_http_and_https()
        {
            File.WriteAllText(ibmi_.remote("home/page.txt"), "served over http");
            string local = ibmi_.local("page.txt");

            // An http URL downloads by default. With Download: false, the https call writes the
            // local file to the server.
            Assert.Equal(RC_SUCCESS, doTransfer("http://127.0.0.1:" + ibmi_.HttpPort + "/home/page.txt", local));
            Assert.Equal("served over http", File.ReadAllText(local));
            Assert.Equal(RC_SUCCESS, doTransfer("https://127.0.0.1:" + ibmi_.HttpsPort + "/home/put.txt", local, Download: false, SSL: true));
            Assert.Equal("served over http", File.ReadAllText(ibmi_.remote("home/put.txt")));

            // A FileTransfer that is never given a proxy goes straight to the server.
            new FileTransfer { URI = "http://127.0.0.1:" + ibmi_.HttpPort + "/home/page.txt", LocalFile = ibmi_.local("page-direct.txt") }.transfer();
            Assert.Equal("served over http", File.ReadAllText(ibmi_.local("page-direct.txt")));
        }

        [Fact]
        public void doTransfer_goes_through_the_proxy()
        {
            // The proxy process gets a fresh port, admits only loopback clients and keeps its own
            // log. start waits until it accepts connections.
            int port = freePort();
            string config = ibmi_.local("tinyproxy.conf");
            string log = ibmi_.local("tinyproxy.log");
            File.WriteAllText(config, "Port " + port + "\nListen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\nLogFile \"" + log + "\"\n");
            ibmi_.start("tinyproxy", port, "-d", "-c", config);
            File.WriteAllText(ibmi_.remote("home/proxied.txt"), "through the proxy");
            string url = "http://127.0.0.1:" + ibmi_.HttpPort + "/home/proxied.txt";

            // proxyServer sends the request through the proxy. The proxy log's GET line with the
            // full URL shows that the request passed through it.
            Assert.Equal(RC_SUCCESS, doTransfer(url, ibmi_.local("proxied.txt"), proxyServer: "http://127.0.0.1:" + port));
            Assert.Equal("through the proxy", File.ReadAllText(ibmi_.local("proxied.txt")));
            Assert.Contains("GET " + url, File.ReadAllText(log));
        }

        [Fact]
        public void doTransfer_writes_its_call_and_its_error_to_the_log_file()
        {
            string log = ibmi_.local("doTransfer.log");
            string url = "ftp://127.0.0.1:" + ibmi_.FtpPort + "/home/url.txt";

            Assert.Equal(RC_BAD_LOGIN, doTransfer(url, ibmi_.local("url.txt"), log, User, "wrong"));
            // The log uses CRLF line ends. It starts with the URI, lists the username but never
            // the password, records the WebException and ends with the rc.
            string text = File.ReadAllText(log);
            Assert.StartsWith("doTransfer called with:\r\n  URI: " + url + "\r\n", text);
            Assert.Contains("  username: " + User + "\r\n", text);
            Assert.DoesNotContain("wrong", text);
            Assert.Contains("  ERROR: System.Net.WebException", text);
            Assert.EndsWith("rc=" + RC_BAD_LOGIN + "\r\n", text);
            // A log path inside a folder that does not exist gives RC_LOGFILE_FAILURE even with
            // the right password.
            Assert.Equal(RC_LOGFILE_FAILURE, doTransfer(url, ibmi_.local("url.txt"), ibmi_.local("no-folder/doTransfer.log"), User, Password));
        }
    }
}
