/*
 * Holds the server, credentials and the two paths for one file transfer, and fixes the order every
 * transfer follows. transferFrom and transferTo each call verifyProperties before the abstract
 * transferFromImpl or transferToImpl. Subclasses can therefore assume all five string settings are
 * non-null and both paths are non-empty.
 */
using System;

namespace IBM.iDoctor.Transfer
{
    public abstract class IFSFileTransfer
    {
        private string localfile_;
        private string password_;
        private string servername_;
        private string remotefile_;
        private string userid_;
        /// <summary>
        /// Binary by default. FTPIFSFileTransfer copies it onto each request it builds.
        /// </summary>
        private bool binary_ = true;

        public string ServerName
        {
            get { return servername_; }
            set { servername_ = value; }
        }

        public string UserID
        {
            get { return userid_; }
            set { userid_ = value; }
        }

        public string Password
        {
            // The getter is protected: outside code can set the password, but only subclasses can
            // read it to build credentials.
            protected get { return password_; }
            set { password_ = value; }
        }

        public string LocalFile
        {
            get { return localfile_; }
            set { localfile_ = value; }
        }

        public string RemoteFile
        {
            get { return remotefile_; }
            set { remotefile_ = value; }
        }

        public bool BinaryMode
        {
            get { return binary_; }
            set { binary_ = value; }
        }
        
        public void transferFrom()
        {
            verifyProperties();

            transferFromImpl();
        }

        public void transferTo()
        {
            verifyProperties();

            transferToImpl();
        }

        protected abstract void transferToImpl();

        protected abstract void transferFromImpl();

        /// <summary>
        /// Null checks run before the length checks, so Length is never read on null. ServerName,
        /// UserID and Password may still be empty strings.
        /// </summary>
        protected void verifyProperties()
        {
            if (ServerName == null)
                throw new ArgumentNullException("SystemName");
            if (UserID == null)
                throw new ArgumentNullException("UserID");
            if (Password == null)
                throw new ArgumentNullException("Password");
            if (LocalFile == null)
                throw new ArgumentNullException("LocalFile");
            if (RemoteFile == null)
                throw new ArgumentNullException("RemoteFile");
            if (LocalFile.Length == 0)
                throw new ArgumentOutOfRangeException("LocalFile");
            if (RemoteFile.Length == 0)
                throw new ArgumentOutOfRangeException("RemoteFile");
        }  
    }
}
