/*
 * Runs a batch of FTP transfers from the command line. Eight positional arguments give the
 * connection settings, a log file and an action file. Each line of the action file is split into
 * comma-separated fields and run as a download or an upload over one FTPHelper connection. Trace
 * output goes to the console and the log file, and any exception is caught at the end of Main and
 * traced, which stops the remaining lines.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using iDoctorFTP;

namespace iDoctorFTPHelper
{
    class Program
    {
        /// <summary>
        /// These hold the parsed state for Main; m_action, m_localfile and m_remotefile carry over
        /// between lines, so a line with fewer fields keeps the previous line's values.
        /// </summary>
        static string m_host, m_user, m_pass, m_logfile, m_passive, m_actionfile, m_localfile, m_remotefile;
        static int m_port;
        static EncryptMode m_encryptMode = EncryptMode.None;
        static FTPAction m_action = FTPAction.DownloadFile;

        static void Main(string[] args) {
            try {
                //send the tracing output to the console.
                Trace.AddListener(new System.Diagnostics.ConsoleTraceListener());

                Stream logStream;
                // Arguments are read strictly by position; any other count prints the usage text
                // and throws, and the outer catch traces the exception.
                if (args.Length == 8) {
                    int arg = 0;
                    m_host = args[arg++];
                    m_port = int.Parse(args[arg++]);
                    m_user = args[arg++];
                    m_pass = args[arg++];
                    m_logfile = args[arg++];
                    // The number is cast directly to EncryptMode; the usage text lists 0 none, 1
                    // explicit and 2 implicit.
                    m_encryptMode = (EncryptMode)int.Parse(args[arg++]);
                    m_passive = args[arg++];
                    m_actionfile = args[arg++];
                } else {
                    string msg = "Incorrect parameters supplied. Expected: <hostname> <port> <user> <password> <logfile> <encryptmode> <passive> <inputfile>";
                    Trace.WriteLine(msg);
                    Trace.WriteLine("<hostname> system name or IP address");
                    Trace.WriteLine("<port> 0 to automatically determine based on encryptmode or the actual port number");
                    Trace.WriteLine("<user> user name");
                    Trace.WriteLine("<password> password for the user");
                    Trace.WriteLine("<logfile> results of the FTP transaction");
                    Trace.WriteLine("<encryptmode> 0=none, 1=explicit (doesn't work on IBM i), 2=implicit");
                    Trace.WriteLine("<passive> 0=active(not recommended), 1=passive");
                    Trace.WriteLine("<inputfile> This text file shall contain the following format on each line:");
                    Trace.WriteLine("<action> <actionparms>");
                    Trace.WriteLine("0=DownloadFile,<localfile>,<remotefile>");
                    Trace.WriteLine("1=UploadFile,<localfile>,<remotefile>");
                    throw new InvalidOperationException(msg);
                }
                logStream = File.Create(m_logfile);
                if (logStream != null) Trace.AddListener(new System.Diagnostics.TextWriterTraceListener(logStream));

                Trace.WriteLine("iDoctorFTPHelper log file");

                using (FTPHelper ftp = new FTPHelper(m_host, m_user, m_pass, m_encryptMode)) {
                    ftp.Port = m_port;
                    // Only the exact string "0" forces active mode; any other value keeps the
                    // default data connection.
                    if (m_passive == "0") { ftp.DataConnectionType = FTPConnectionType.ForceActive; } else { ftp.DataConnectionType = FTPConnectionType.Default; }
                    if (ftp.Connect() == true) {
                        int fileProcessed = 0;
                        Regex CSVParser = new Regex(@"(?:^|,)(""(?:[^""]+|"""")*""|[^,]*)", RegexOptions.Compiled);
                        //Read the input file.
                        string line;
                        StreamReader readStream = new StreamReader(m_actionfile);
                        while ((line = readStream.ReadLine()) != null) {
                            int itemNumber = 0;
                            foreach (Match m in CSVParser.Matches(line)) {
                                string val = m.Value.TrimStart(',');
                                // Removes the separator comma, every quote character and
                                // surrounding spaces, so the example above yields 1, C:\a b.txt
                                // and /x.txt.
                                val = val.Replace("\"", string.Empty).Trim();

                                // The first field picks the action (0 download, 1 upload); an
                                // empty or non-numeric first field makes int.Parse throw and ends
                                // the batch.
                                if (itemNumber == 0) { m_action = (FTPAction)int.Parse(val); }
                                else {
                                    if (m_action == FTPAction.UploadFile || m_action == FTPAction.DownloadFile) {
                                        if (itemNumber == 1) { m_localfile = val; }
                                        else if (itemNumber == 2) { m_remotefile = val; }
                                    }
                                }
                                itemNumber++;
                            }
                            if (m_action == FTPAction.DownloadFile) { ftp.DownloadFile(m_localfile, m_remotefile); }
                            else if (m_action == FTPAction.UploadFile) { ftp.UploadFile(m_localfile, m_remotefile); }
                            fileProcessed++;
                        }
                        readStream.Close();
                    }
                }
            } catch (Exception ex) { Trace.WriteLine(ex.ToString()); }
        }
    }
}
