// for SSL FTP
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace IBM.iDoctor.Transfer
{
    /// <summary>
    /// A subclass of the FTPSaveFileTransfer for initiating FTP SSL data transfers
    /// </summary>
    public class SSLFTPSaveFileTransfer : FTPSaveFileTransfer
    {
        private bool implicitSSL_ = false; // default

        #region Public Methods

        /// <summary>
        /// The SSL mode for the connection. Default is Explicit SSL (false).
        /// </summary>
        public bool ImplicitSSL
        {
            get
            {
                return implicitSSL_;
            }
            set
            {
                implicitSSL_ = value;
            }
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Initiates a FTP transfer from the server.
        /// </summary>
        protected override void transferFromImpl()
        {
            // Implicit SSL is rejected before any request is built, so setting ImplicitSSL to true
            // makes every transfer throw.
            if (implicitSSL_)
            {
                throw new System.ArgumentException("Implicit SSL not currently supported.", "ImplicitSSL");
            }
            else
            {
                // This callback is static on ServicePointManager, so it applies to every later
                // HTTPS and FTPS request in the AppDomain.
                ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            }

            FtpWebRequest req = buildFTPDownloadRequest(implicitSSL_);

            // Must be set before the request is sent; it makes the FTP session switch to TLS
            // explicitly.
            req.EnableSsl = true;

            getFileFromServer(req);
        }

        /// <summary>
        /// Initiates a FTP transfer to the server.
        /// </summary>
        protected override void transferToImpl()
        {
            if (implicitSSL_)
            {
                throw new System.ArgumentException("Implicit SSL not currently supported.", "ImplicitSSL");
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            }

            FtpWebRequest req = buildFTPUploadRequest(implicitSSL_);

            req.EnableSsl = true;

            sendFileToServer(req);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Accepts the server certificate only when the chain, name and availability checks all
        /// report no errors.
        /// </summary>
        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        #endregion
    }
}
