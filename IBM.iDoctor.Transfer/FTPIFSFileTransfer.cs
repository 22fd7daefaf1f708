/*
 * Moves a single file between a local path and an FTP server's file system, filling in the two
 * abstract transfer steps of IFSFileTransfer. Each direction builds a new FtpWebRequest from the
 * inherited server name, credentials, binary flag and remote path, then copies the file in 10K
 * chunks. The base class has already validated those properties before either step runs. The
 * request helpers are protected, so SSLFTPIFSFileTransfer reuses them and only switches SSL on
 * before streaming.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace IBM.iDoctor.Transfer
{
    class FTPIFSFileTransfer : IFSFileTransfer
    {
        /// <summary>
        /// Passive by default. It is read only when a request is built, so a change affects the
        /// next transfer.
        /// </summary>
        private bool passive_ = true;

        public bool PassiveMode
        {
            get { return passive_; }
            set { passive_ = value; }
        }

        protected FtpWebRequest buildFTPDownloadRequest(bool implicitSSL)
        {
            string requestUriString = buildFTPRequestString(implicitSSL);

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(requestUriString);

            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(UserID, Password);

            request.UseBinary = BinaryMode;
            // Without keep-alive, the control connection closes after this one request instead of
            // being pooled for reuse.
            request.KeepAlive = false;
            request.UsePassive = PassiveMode;

            return request;
        }

        protected FtpWebRequest buildFTPUploadRequest(bool implicitSSL)
        {
            string requestUriString = buildFTPRequestString(implicitSSL);

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(requestUriString);

            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(UserID, Password);

            request.UseBinary = BinaryMode;
            request.KeepAlive = false;
            request.UsePassive = PassiveMode;

            return request;
        }

        protected string buildFTPRequestString(bool implicitSSL)
        {
            StringBuilder requestUriString = new StringBuilder();

            requestUriString.Append("ftp://");
            requestUriString.Append(ServerName);
            requestUriString.Append("/%2F");

            if (!RemoteFile.StartsWith("/"))
                requestUriString.Append('/');

            requestUriString.Append(RemoteFile);

            return requestUriString.ToString();
        }

        protected void getFileFromServer(FtpWebRequest request)
        {
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            Stream ftpstream = response.GetResponseStream();

            // FileMode.Create overwrites an existing local file. A missing local directory raises
            // DirectoryNotFoundException, which TransferUtilities.receiveIFSFile turns into
            // RC_DIR_NOT_FOUND.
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
            // Closing the writer flushes the buffered stream and closes the file, so the last
            // chunk reaches disk only here.
            binarystream.Close();
            response.Close();
        }

        protected void sendFileToServer(FtpWebRequest request)
        {
            Stream ftpstream = request.GetRequestStream();

            // The local file must already exist; otherwise FileNotFoundException is raised, which
            // sendIFSFile reports as RC_LOCALFILE_NOT_FOUND.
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
            // The request stream has to be closed before GetResponse; closing it ends the upload.
            ftpstream.Close();

            // Get the response ... not sure if this is necessary, but let's play nice.
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            response.Close();
        }

        protected override void transferFromImpl()
        {
            FtpWebRequest request = buildFTPDownloadRequest(false);
            getFileFromServer(request); 
        }

        protected override void transferToImpl()
        {
            FtpWebRequest request = buildFTPUploadRequest(false);
            sendFileToServer(request);
        }
    }
}
