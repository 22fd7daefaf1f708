using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Xunit;
using static IBM.iDoctor.Tests.StandIns;

namespace IBM.iDoctor.Tests
{
    /// <summary>
    /// iDoctorFTPHelper run as its own process, as a user runs it, against the stand-in IBM i.
    /// </summary>
    [Collection("stand-ins")]
    public class FTPHelperTests
    {
        private readonly StandIns ibmi_;

        public FTPHelperTests(StandIns ibmi)
        {
            ibmi_ = ibmi;
        }

        /// <summary>
        /// Runs the helper, which ends without a crash whatever happens, and returns what it printed.
        /// </summary>
        private static string run(params string[] args)
        {
            // The executable is looked up in the test assembly's base directory.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "iDoctorFTPHelper"), args);
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Standard output is read to its end before WaitForExit, since waiting first could
                // block once the child fills the pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Exit code 0 is required even for failing runs, so failures are checked through
                // the output and the log instead.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Theory]
        [InlineData(0, "1")]    // no encryption, passive
        [InlineData(1, "1")]    // explicit TLS
        [InlineData(2, "1")]    // implicit TLS
        [InlineData(0, "0")]    // active
        public void Helper_runs_the_downloads_and_uploads_of_its_input_file(int encryptMode, string passive)
        {
            // Encryption mode 2 goes to the implicit TLS server, 1 to the explicit TLS server and
            // 0 to plain FTP, matching the EncryptMode numbers.
            int port = encryptMode == 2 ? ibmi_.ImplicitFtpPort : encryptMode == 1 ? ibmi_.SSLFtpPort : ibmi_.FtpPort;
            // For example, implicit TLS in passive mode gives the tag "21".
            string tag = encryptMode + passive;
            byte[] savf = RandomNumberGenerator.GetBytes(30000);
            File.WriteAllBytes(ibmi_.remote("QSYS.LIB/MYLIB.LIB/DOWN" + tag + ".SAVF"), savf);
            File.WriteAllText(ibmi_.local("up" + tag + ".txt"), "uploaded by the helper");
            string input = ibmi_.local("input" + tag + ".txt");
            // The download line quotes its local path and the upload line does not, so both forms
            // of that field are tried.
            File.WriteAllLines(input, new string[] {
                "0,\"" + ibmi_.local("down" + tag + ".savf") + "\",/QSYS.LIB/MYLIB.LIB/DOWN" + tag + ".SAVF",
                "1," + ibmi_.local("up" + tag + ".txt") + ",/home/up" + tag + ".txt" });
            string log = ibmi_.local("helper" + tag + ".log");

            // Argument order is host, port, user, password, log file, encryption mode, passive
            // flag ("1" passive, "0" active) and input file.
            run("127.0.0.1", port.ToString(), User, Password, log, encryptMode.ToString(), passive, input);

            Assert.Equal(savf, File.ReadAllBytes(ibmi_.local("down" + tag + ".savf")));
            Assert.Equal("uploaded by the helper", File.ReadAllText(ibmi_.remote("home/up" + tag + ".txt")));
            string conversation = File.ReadAllText(log);
            Assert.Contains("SITE NAMEFMT 1", conversation);
            Assert.Contains("PASS ***", conversation);
            Assert.DoesNotContain(Password, conversation);
            // AUTH TLS shows only in explicit mode, because implicit TLS is encrypted from the
            // start. PROT P shows in both TLS modes, and EPRT only when data connections are
            // active.
            Assert.Equal(encryptMode == 1, conversation.Contains("Command:  AUTH TLS"));
            Assert.Equal(encryptMode != 0, conversation.Contains("Command:  PROT P"));
            Assert.Equal(passive == "0", conversation.Contains("Command:  EPRT"));
        }

        [Fact]
        public void Helper_without_its_eight_arguments_prints_its_usage()
        {
            // With three arguments the helper still exits with 0 and prints both the expected
            // argument list and the input-line format.
            string output = run("127.0.0.1", "21", User);

            Assert.Contains("Incorrect parameters supplied. Expected: <hostname> <port> <user> <password> <logfile> <encryptmode> <passive> <inputfile>", output);
            Assert.Contains("1=UploadFile,<localfile>,<remotefile>", output);
        }

        [Fact]
        public void Helper_with_a_wrong_password_logs_the_error()
        {
            string input = ibmi_.local("input-wrong.txt");
            // The input names a download that must never take place.
            File.WriteAllText(input, "0," + ibmi_.local("never.txt") + ",/home/never.txt\n");
            string log = ibmi_.local("helper-wrong.log");

            string output = run("127.0.0.1", ibmi_.FtpPort.ToString(), User, "wrong", log, "0", "1", input);

            string conversation = File.ReadAllText(log);
            // 530 is the FTP reply to a refused login. The exception's type name must reach
            // standard output.
            Assert.Contains("Response: 530", conversation);
            Assert.Contains("FtpAuthenticationException", output);
            // The failed login ends the run: no transfer is tried on the connection.
            Assert.DoesNotContain("OpenRead", conversation);
            Assert.False(File.Exists(ibmi_.local("never.txt")));
        }
    }
}
