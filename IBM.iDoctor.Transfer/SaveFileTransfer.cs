/*
 * Holds the server, credentials, library, save file name and local path for a save file transfer.
 * It enforces validate-then-transfer: transferFrom and transferTo call verifyProperties before the
 * abstract transferFromImpl or transferToImpl. Subclasses such as FTPSaveFileTransfer therefore
 * build remote paths from names already known to be 1 to 10 characters long.
 */
using System;

namespace IBM.iDoctor.Transfer
{
    public abstract class SaveFileTransfer
    {
        private string localfile_;
        private string password_;
        private string servername_;
        private string targetfile_;
        private string targetlib_;
        private string userid_;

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
            // The getter is protected, so the password can be set from outside but read only by
            // subclasses.
            protected get { return password_; }
            set { password_ = value; }
        }

        public string LocalFile
        {
            get { return localfile_; }
            set { localfile_ = value; }
        }

        public string SaveFileName
        {
            get { return targetfile_; }
            set { targetfile_ = value; }
        }

        public string SaveFileLibrary
        {
            get { return targetlib_; }
            set { targetlib_ = value; }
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
        /// All null checks run before any length check, so a missing value throws
        /// ArgumentNullException even when another value is too long. Names must be 1 to 10
        /// characters: ABCDEFGHIJ passes, while ABCDEFGHIJK or an empty name throws
        /// ArgumentOutOfRangeException, which the TransferUtilities helpers report as
        /// RC_ARG_INVALID.
        /// </summary>
        protected void verifyProperties()
        {
            if (ServerName == null)
                throw new ArgumentNullException("SystemName");
            if (UserID == null)
                throw new ArgumentNullException("UserID");
            if (Password == null)
                throw new ArgumentNullException("Password");
            if (SaveFileLibrary == null)
                throw new ArgumentNullException("TargetLibrary");
            if (SaveFileName == null)
                throw new ArgumentNullException("TargetFile");
            if (LocalFile == null)
                throw new ArgumentNullException("LocalFile");
            if (SaveFileName.Length > 10 || SaveFileName.Length == 0)
                throw new ArgumentOutOfRangeException("SaveFileName");
            if (SaveFileLibrary.Length > 10 || SaveFileLibrary.Length == 0)
                throw new ArgumentOutOfRangeException("SaveFileLibrary");
            if (LocalFile.Length == 0)
                throw new ArgumentOutOfRangeException("LocalFile");
        }
    }
}
