/*
 * Performs one download or upload of a local file against an ftp or http URI, with optional
 * credentials, proxy and SSL. The caller sets properties and calls transfer. transfer validates
 * and normalizes them, builds a request that fits the scheme and direction, and installs a
 * certificate check when SSL is on. It then copies the file in 10K chunks one way or the other.
 * Creating the request opens no connection, so the check installed afterwards still applies to it.
 * Password and proxy getters are protected, so callers can set these values but not read them
 * back.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IBM.iDoctor.Transfer
{
    public class FileTransfer
    {
        private string uri_;
        /// <summary>
        /// Binary, passive and download default to true and SSL to false, so an object with only
        /// URI and LocalFile set downloads over plain FTP in binary passive mode.
        /// </summary>
        private bool binary_ = true;
        private bool passive_ = true;
        private bool SSL_;
        private bool download_ = true;
        private string localfile_;
        private string userid_;
        private string password_;
        private string proxy_;
        private string proxyUserid_;
        private string proxyPassword_;

        public string URI
        {
            get { return uri_; }
            set { uri_ = value; }
        }

        public bool BinaryMode
        {
            get { return binary_; }
            set { binary_ = value; }
        }

        public bool PassiveMode
        {
            get { return passive_; }
            set { passive_ = value; }
        }

        public bool SSL
        {
            get { return SSL_; }
            set { SSL_ = value; }
        }

        public bool Download
        {
            get { return download_; }
            set { download_ = value; }
        }

        public string LocalFile
        {
            get { return localfile_; }
            set { localfile_ = value; }
        }

        public string UserID
        {
            get { return userid_; }
            set { userid_ = value; }
        }

        public string Password
        {
            protected get { return password_; }
            set { password_ = value; }
        }

        public string Proxy
        {
            protected get { return proxy_; }
            set { proxy_ = value; }
        }

        public string ProxyUser
        {
            protected get { return proxyUserid_; }
            set { proxyUserid_ = value; }
        }

        public string ProxyPassword
        {
            protected get { return proxyPassword_; }
            set { proxyPassword_ = value; }
        }
    
        public void transfer()
        {
            // This must run first: it trims URI and turns a null Proxy into an empty string, which
            // BuildRequest relies on when it compares Proxy with the empty string.
            verifyProperties();

            WebRequest request = BuildRequest();

            // The callback is stored process-wide in ServicePointManager, so it also checks
            // certificates for any later request in the process.
            if (SSL)
                ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;

            if (Download)
                getFileFromServer(request);
            else
                sendFileToServer(request);
        }
    
        private WebRequest BuildRequest()
        {
            WebRequest request;
            bool bFTP = false;

            // Check to see if we have ftp ... otherwise assume http.
            if (URI.StartsWith("ftp"))
            {
                bFTP = true;
                request = WebRequest.Create(URI);

                if (Download)
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                else
                    request.Method = WebRequestMethods.Ftp.UploadFile;
            }
            else if (URI.StartsWith("http"))
            {
                request = WebRequest.Create(URI);

                if (Download)
                    request.Method = WebRequestMethods.Http.Get;
                else
                    request.Method = WebRequestMethods.Http.Put;
            }
            else
            {
                throw new ArgumentException("URI must start with ftp:, http: or https:.", "URI");
            }

            // Set the proxy server if given.
            if (Proxy != "")
            {
                WebProxy proxy = new WebProxy(new Uri(Proxy));

                if (ProxyUser != "")
                    proxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword);
                else  // use the current user and their RA
                {
                    proxy.UseDefaultCredentials = true;
                    proxy.Credentials = null;
                }

                request.Proxy = proxy;
            }

            // Set username & password.
            if (UserID != "")
                request.Credentials = new NetworkCredential(UserID, Password);

            // Set other FTP properties
            if (bFTP)
            {
                ((FtpWebRequest)request).EnableSsl = SSL;
                ((FtpWebRequest)request).UseBinary = BinaryMode;
                ((FtpWebRequest)request).KeepAlive = false;
                ((FtpWebRequest)request).UsePassive = PassiveMode;
            }

            return request;
        }
    
        /// <summary>
        /// Only URI and LocalFile are checked, and only LocalFile must be non-empty. An empty URI
        /// passes here and is then rejected by BuildRequest's prefix test.
        /// </summary>
        protected void verifyProperties()
        {
            if (URI == null)
                throw new ArgumentNullException("URI");
            if (LocalFile == null)
                throw new ArgumentNullException("LocalFile");
            if (LocalFile.Length == 0)
                throw new ArgumentOutOfRangeException("LocalFile");

            // Trimming writes back to the property, so a URI with leading spaces still matches the
            // ftp or http prefix test.
            URI = URI.Trim();
            Proxy = (Proxy ?? "").Trim();
        }

        protected void getFileFromServer(WebRequest request)
        {
            // Uses the base WebResponse, so one copy loop serves both an FTP download and an HTTP
            // GET body.
            WebResponse response = request.GetResponse();
            Stream ftpstream = response.GetResponseStream();

            // FileMode.Create overwrites an existing local file, and a missing folder raises
            // DirectoryNotFoundException.
            FileStream filestream = new FileStream(LocalFile, FileMode.Create);
            BufferedStream bufferstream = new BufferedStream(filestream);
            BinaryWriter binarystream = new BinaryWriter(bufferstream);

            // Write the bytes from the ftpstream to the filestream in 10K buffers.
            byte[] buffer = new byte[10 * 1024];
            int readCount = ftpstream.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                binarystream.Write(buffer, 0, readCount);
                readCount = ftpstream.Read(buffer, 0, buffer.Length);
            }

            ftpstream.Close();
            // Closing the writer flushes the buffer and closes the file, so the local copy is
            // complete only after this call.
            binarystream.Close();
            response.Close();
        }

        protected void sendFileToServer(WebRequest request)
        {
            // For FTP upload and HTTP PUT alike, the local bytes become the request body written
            // through this stream.
            Stream ftpstream = request.GetRequestStream();

            FileStream filestream = new FileStream(LocalFile, FileMode.Open);
            BufferedStream bufferstream = new BufferedStream(filestream);
            BinaryReader binarystream = new BinaryReader(bufferstream);

            // Write the bytes from the filestream to the ftpstream in 10K buffers.
            byte[] buffer = new byte[10 * 1024];
            int readCount = binarystream.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                ftpstream.Write(buffer, 0, readCount);
                readCount = binarystream.Read(buffer, 0, buffer.Length);
            }

            binarystream.Close();
            // The request body must be closed before GetResponse, which then returns the server's
            // final reply.
            ftpstream.Close();

            // Get the response ... not sure if this is necessary, but let's play nice.
            WebResponse response = request.GetResponse();
            response.Close();
        }

        /// <summary>
        /// Accepts the server certificate only when no SSL policy errors are reported, so an
        /// untrusted chain, a name mismatch or a missing certificate ends the connection.
        /// </summary>
        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
