/*
 * Wraps an iDoctorFTP Client for transfers of single files. The connection settings are set first.
 * Connect copies them into a new Client and opens the session. DownloadFile and UploadFile then
 * stream files over that shared Client field, so Connect must succeed before either is called.
 * Dispose, called directly or from the finalizer, releases the Client if one was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using iDoctorFTP;

namespace iDoctorFTPHelper
{
    class FTPHelper : IDisposable
    {
        protected string m_host;
        public string Host {
            get { return m_host; }
            set { m_host = value; }
        }
        /// <summary>
        /// Left at 0 unless set; the program's usage text says 0 lets the port follow the
        /// encryption mode.
        /// </summary>
        int m_port = 0;
        public int Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        protected string m_user;
        public string User {
            get { return m_user; }
            set { m_user = value; }
        }
        protected string m_password;
        public string Password {
            get { return m_password; }
            set { m_password = value; }
        }
        
        /// <summary>
        /// Has no property, so it can only be set through the four-argument constructor.
        /// </summary>
        protected EncryptMode m_mode = EncryptMode.None;

        protected FTPConnectionType m_dataConnectionType = FTPConnectionType.Default;
        public FTPConnectionType DataConnectionType {
            get { return m_dataConnectionType; }
            set { m_dataConnectionType = value; }
        }

        protected Client m_cl;

        public FTPHelper() { }

        public FTPHelper(string host, string user, string password, EncryptMode mode) {
            Host = host;
            User = user;
            Password = password;
            m_mode = mode;
        }

        ~FTPHelper() {
            Dispose();
        }

        public bool Connect() {
            // Returns false without touching the network when host, user or password is null or
            // empty.
            if (string.IsNullOrEmpty(Host) || string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Password)) { return false; }

            try {
                m_cl = new Client();
                m_cl.Credentials = new System.Net.NetworkCredential(User, Password);
                m_cl.Host = Host;
                m_cl.Port = Port;
                m_cl.EncryptionMode = m_mode;

                m_cl.DataConnectionType = DataConnectionType;
                m_cl.Connect();
                // Sent right after the connection opens, so the setting is in place before any
                // transfer.
                m_cl.Execute("SITE NAMEFMT 1");

            } catch (Exception ex) {
                // A failure in setup, connecting or the SITE command is printed and reported as
                // false rather than thrown.
                Console.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }


        /// <summary>
        /// Download a file from the system.
        /// </summary>
        public bool DownloadFile(string localfile, string remotefile) {
            using (Stream strm = m_cl.OpenRead(remotefile)) {
                using (FileStream fs = File.Create(localfile)) {
                    const int bufsiz = 0x2000;
                    byte[] buffer = new byte[bufsiz];
                    int nbytes;
                    // Copies in 0x2000-byte (8 KB) chunks until Read returns 0 at the end of the
                    // remote stream.
                    while ((nbytes = strm.Read(buffer, 0, buffer.Length)) > 0) {
                        fs.Write(buffer, 0, nbytes);
                    }
                    fs.Close();
                    strm.Flush();
                    // Returns true only after the full copy; errors from opening, reading or
                    // writing reach the caller as exceptions.
                    return true;
                }
            }
        }

        /// <summary>
        /// Upload a file to the system.
        /// </summary>
        public bool UploadFile(string localFile, string remotefile) {
            using (FileStream fs = File.OpenRead(localFile))
            using (Stream strm = m_cl.OpenWrite(remotefile)) {
                fs.CopyTo(strm);
                return true;
            }
        }

        public void Dispose() {
            if (m_cl != null) { m_cl.Dispose(); }
        }
    }
}
