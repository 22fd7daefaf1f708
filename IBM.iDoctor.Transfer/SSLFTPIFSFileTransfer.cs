/*
 * Runs the base class FTP transfers over explicit SSL. Each direction rejects ImplicitSSL with
 * ArgumentException before connecting. It then installs a certificate check that accepts only
 * error-free certificates, and turns on SSL for the request before streaming. The check is stored
 * in ServicePointManager, so it stays in force for later requests in the process.
 */
using System;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IBM.iDoctor.Transfer
{
    class SSLFTPIFSFileTransfer : FTPIFSFileTransfer
    {
        private bool implicitSSL_;

        public bool ImplicitSSL
        {
            get { return implicitSSL_; }
            set { implicitSSL_ = value; }
        }

        protected override void transferFromImpl()
        {
            if (implicitSSL_)
                throw new ArgumentException("Implicit SSL not currently supported.", "ImplicitSSL");

            ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            
            FtpWebRequest request = buildFTPDownloadRequest(implicitSSL_);
            // SSL must be on before getFileFromServer sends the request.
            request.EnableSsl = true;

            getFileFromServer(request);
        }

        protected override void transferToImpl()
        {
            if (implicitSSL_)
                throw new ArgumentException("Implicit SSL not currently supported.", "ImplicitSSL");

            ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;

            FtpWebRequest request = buildFTPUploadRequest(implicitSSL_);
            request.EnableSsl = true;

            sendFileToServer(request);
        }

        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
