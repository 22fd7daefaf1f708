using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Policy;

namespace IBM.iDoctor.Transfer
{
    /// <summary>
    /// These entry points return an int status instead of throwing. Every exception raised inside
    /// their try blocks ends as one of the RC_ constants.
    /// </summary>
    public class TransferUtilities
    {
        /// <summary>
        /// Only these two values are accepted for transferMethod. Any other value returns
        /// RC_ARG_INVALID before any object is set up.
        /// </summary>
        public const int METHOD_FTP = 1;
        public const int METHOD_SSLFTP = 2;

        /// <summary>
        /// 0 means success and every failure code is negative, so rc &lt; 0 signals failure.
        /// </summary>
        public const int RC_SUCCESS = 0;
        public const int RC_ARG_MISSING = -1;
        public const int RC_ARG_INVALID = -2;
        public const int RC_BAD_LOGIN = -3;
        public const int RC_NO_CONNECTION = -4;
        public const int RC_LIBRARY_NOT_FOUND = -5;
        public const int RC_SSL_ERROR = -6;
        public const int RC_LOCALFILE_NOT_FOUND = -7;
        public const int RC_REMOTEFILE_NOT_FOUND = -8;
        public const int RC_DIR_NOT_FOUND = -9;
        public const int RC_PROXY_NOT_FOUND = -10;
        /// <summary>
        /// Set only by doTransfer, when the log file cannot be written.
        /// </summary>
        public const int RC_LOGFILE_FAILURE = -11;

        /// <summary>
        /// Used for any exception with no specific code, including FTP replies that are not mapped.
        /// </summary>
        public const int RC_UNKNOWN_ERROR = -100;

        /// <summary>
        /// Downloads a file through an FTP or FTP-over-SSL transfer object. The catch blocks are
        /// ordered from specific to general, with catch (Exception) last so that nothing escapes.
        /// </summary>
        public static int receiveIFSFile(int transferMethod,
                                         bool useBinary,
                                         string systemname,
                                         string username,
                                         string password,
                                         string remotefile,
                                         string localfile)
        {
            int rc = RC_SUCCESS;
            IFSFileTransfer ifs_file = null;


            //  Figure out which type of transfer we need to do.
            switch (transferMethod)
            {
                case METHOD_FTP:
                    ifs_file = new FTPIFSFileTransfer();
                    break;
                case METHOD_SSLFTP:
                    ifs_file = new SSLFTPIFSFileTransfer();
                    break;
                default:
                    // Unknown method.
                    return RC_ARG_INVALID;
            }

            // Setup and transfer the file from the QSYS.LIB file system
            // using the ftp protocol.
            try
            {
                // Setup our transfer object.
                ifs_file.ServerName = systemname;
                ifs_file.UserID = username;
                ifs_file.Password = password;
                ifs_file.RemoteFile = remotefile;
                ifs_file.LocalFile = localfile;
                ifs_file.BinaryMode = useBinary;

                // Transfer the file from the IBM i.
                ifs_file.transferFrom();
            }
            catch (ArgumentNullException)
            {
                // One of properties (user id, password, file, etc) wasn't provided.
                return RC_ARG_MISSING;
            }
            catch (ArgumentOutOfRangeException)
            {
                // One of the properties (filename, library name) probably isn't specified correctly.
                return RC_ARG_INVALID;
            }
            catch (AuthenticationException)
            {
                // Some SSL related error occurred.
                return RC_SSL_ERROR;
            }
            catch (FileNotFoundException)
            {
                // Any FileNotFoundException is reported as the local file being missing.
                return RC_LOCALFILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException)
            {
                // Any DirectoryNotFoundException, e.g. a local path whose folder does not exist.
                return RC_DIR_NOT_FOUND;
            }
            catch (WebException e)
            {
                // Response is null when there was no reply or when the reply was not FTP. Both
                // become Undefined and so RC_NO_CONNECTION.
                FtpWebResponse response = e.Response as FtpWebResponse;
                FtpStatusCode status_code = response != null ? response.StatusCode : FtpStatusCode.Undefined;

                switch (status_code)
                {
                    // Don't have login credentials.
                    case FtpStatusCode.NotLoggedIn:
                        rc = RC_BAD_LOGIN;
                        break;
                    // No connection on the other end?
                    case FtpStatusCode.Undefined:
                        rc = RC_NO_CONNECTION;
                        break;
                    // File not found.
                    case FtpStatusCode.ActionNotTakenFileUnavailable:
                        rc = RC_REMOTEFILE_NOT_FOUND;
                        break;
                    // Something else happened ...
                    default:
                        rc = RC_UNKNOWN_ERROR;
                        break;
                }
            }
            // Something else happened ...
            catch (Exception)
            {
                rc = RC_UNKNOWN_ERROR;
            }

            // Still RC_SUCCESS only if transferFrom returned normally.
            return rc;
        }

        /// <summary>
        /// Same steps and code mapping as receiveIFSFile, for a save file named by library and
        /// file. BinaryMode is not set here.
        /// </summary>
        public static int receiveSaveFile(int transferMethod,
                                  string systemname,
                                  string username,
                                  string password,
                                  string targetlib,
                                  string targetfile,
                                  string localfile)
        {
            int rc = RC_SUCCESS;
            SaveFileTransfer savef_file = null;


            //  Figure out which type of transfer we need to do.
            switch (transferMethod)
            {
                case METHOD_FTP:
                    savef_file = new FTPSaveFileTransfer();
                    break;
                case METHOD_SSLFTP:
                    savef_file = new SSLFTPSaveFileTransfer();
                    break;
                default:
                    return RC_ARG_INVALID;
            }

            // Setup and transfer the file from the QSYS.LIB file system
            // using the ftp protocol.
            try
            {
                // Setup our transfer object.
                savef_file.ServerName = systemname;
                savef_file.UserID = username;
                savef_file.Password = password;
                savef_file.SaveFileLibrary = targetlib;
                savef_file.SaveFileName = targetfile;
                savef_file.LocalFile = localfile;

                // Transfer the file from the IBM i.
                savef_file.transferFrom();
            }
            catch (ArgumentNullException)
            {
                // One of properties (user id, password, file, etc) wasn't provided.
                return RC_ARG_MISSING;
            }
            catch (ArgumentOutOfRangeException)
            {
                // One of the properties (filename, library name) probably isn't specified correctly.
                return RC_ARG_INVALID;
            }
            catch (AuthenticationException)
            {
                // Some SSL related error occurred.
                return RC_SSL_ERROR;
            }
            catch (FileNotFoundException)
            {
                return RC_LOCALFILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException)
            {
                return RC_DIR_NOT_FOUND;
            }
            catch (WebException e)
            {
                FtpWebResponse response = e.Response as FtpWebResponse;
                FtpStatusCode status_code = response != null ? response.StatusCode : FtpStatusCode.Undefined;

                switch (status_code)
                {
                    // Don't have login credentials.
                    case FtpStatusCode.NotLoggedIn:
                        rc = RC_BAD_LOGIN;
                        break;
                    // No connection on the other end?
                    case FtpStatusCode.Undefined:
                        rc = RC_NO_CONNECTION;
                        break;
                    // File not found.
                    case FtpStatusCode.ActionNotTakenFileUnavailable:
                        rc = RC_REMOTEFILE_NOT_FOUND;
                        break;
                    // Something else happened ...
                    default:
                        rc = RC_UNKNOWN_ERROR;
                        break;
                }
            }
            // Something else happened ...
            catch (Exception)
            {
                rc = RC_UNKNOWN_ERROR;
            }

            return rc;
        }

        /// <summary>
        /// Upload counterpart of receiveIFSFile, with three differences. A plain ArgumentException
        /// maps to RC_ARG_INVALID, and it must stay after its two subclasses.
        /// DirectoryNotFoundException has no catch of its own, so it ends as RC_UNKNOWN_ERROR. A
        /// 550 reply means RC_LIBRARY_NOT_FOUND instead of a missing remote file.
        /// </summary>
        public static int sendIFSFile(int transferMethod,
                                      bool useBinary,
                                      string systemname,
                                      string username,
                                      string password,
                                      string remotefile,
                                      string localfile)
        {
            int rc = RC_SUCCESS;
            IFSFileTransfer ifs_file = null;

            //  Figure out which type of transfer we need to do.
            switch (transferMethod)
            {
                case METHOD_FTP:
                    ifs_file = new FTPIFSFileTransfer();
                    break;
                case METHOD_SSLFTP:
                    ifs_file = new SSLFTPIFSFileTransfer();
                    break;
                default:
                    return RC_ARG_INVALID;
            }

            // Setup and transfer the file from the QSYS.LIB file system using the ftp protocol.
            try
            {
                // Setup our transfer object.
                ifs_file.ServerName = systemname;
                ifs_file.UserID = username;
                ifs_file.Password = password;
                ifs_file.RemoteFile = remotefile;
                ifs_file.LocalFile = localfile;
                ifs_file.BinaryMode = useBinary;

                // Transfer the file to the IBM i.
                ifs_file.transferTo();
            }
            catch (ArgumentNullException)
            {
                // One of properties (user id, password, file, etc) wasn't provided.
                return RC_ARG_MISSING;
            }
            catch (ArgumentOutOfRangeException)
            {
                // One of the properties (filename, library name) probably isn't specified correctly.
                return RC_ARG_INVALID;
            }
            catch (ArgumentException)
            {
                // Another argument issue probably.
                return RC_ARG_INVALID;
            }
            catch (AuthenticationException)
            {
                // Some SSL related error occurred.
                return RC_SSL_ERROR;
            }
            catch (FileNotFoundException)
            {
                return RC_LOCALFILE_NOT_FOUND;
            }
            catch (WebException e)
            {
                FtpWebResponse response = e.Response as FtpWebResponse;
                FtpStatusCode status_code = response != null ? response.StatusCode : FtpStatusCode.Undefined;
                switch (status_code)
                {
                    // Don't have login credentials.
                    case FtpStatusCode.NotLoggedIn:
                        rc = RC_BAD_LOGIN;
                        break;
                    // No connection on the other end?
                    case FtpStatusCode.Undefined:
                        rc = RC_NO_CONNECTION;
                        break;
                    // Something wrong with the name of the library.  Reuse the RC_LIBRARY_NOT_FOUND.
                    case FtpStatusCode.ActionNotTakenFileUnavailable:
                        rc = RC_LIBRARY_NOT_FOUND;
                        break;
                    // Something else happened ...
                    default:
                        rc = RC_UNKNOWN_ERROR;
                        break;
                }
            }
            // Something else happened ...
            catch (Exception)
            {
                rc = RC_UNKNOWN_ERROR;
            }

            return rc;
        }

        /// <summary>
        /// Upload counterpart of receiveSaveFile, with the same code mapping as sendIFSFile.
        /// </summary>
        public static int sendSaveFile(int transferMethod,
                                        string systemname,
                                        string username,
                                        string password,
                                        string targetlib,
                                        string targetfile,
                                        string localfile)
        {
            int rc = RC_SUCCESS;
            SaveFileTransfer savef_file = null;

            //  Figure out which type of transfer we need to do.
            switch (transferMethod)
            {
                case METHOD_FTP:
                    savef_file = new FTPSaveFileTransfer();
                    break;
                case METHOD_SSLFTP:
                    savef_file = new SSLFTPSaveFileTransfer();
                    break;
                default:
                    return RC_ARG_INVALID;
            }

            // Setup and transfer the file from the QSYS.LIB file system using the ftp protocol.
            try
            {
                // Setup our transfer object.
                savef_file.ServerName = systemname;
                savef_file.UserID = username;
                savef_file.Password = password;
                savef_file.SaveFileLibrary = targetlib;
                savef_file.SaveFileName = targetfile;
                savef_file.LocalFile = localfile;

                // Transfer the file to the IBM i.
                savef_file.transferTo();
            }
            catch (ArgumentNullException)
            {
                // One of properties (user id, password, file, etc) wasn't provided.
                return RC_ARG_MISSING;
            }
            catch (ArgumentOutOfRangeException)
            {
                // One of the properties (filename, library name) probably isn't specified correctly.
                return RC_ARG_INVALID;
            }
            catch (ArgumentException)
            {
                // Another argument issue probably.
                return RC_ARG_INVALID;
            }
            catch (AuthenticationException)
            {
                // Some SSL related error occurred.
                return RC_SSL_ERROR;
            }
            catch (FileNotFoundException)
            {
                return RC_LOCALFILE_NOT_FOUND;
            }
            catch (WebException e)
            {
                FtpWebResponse response = e.Response as FtpWebResponse;
                FtpStatusCode status_code = response != null ? response.StatusCode : FtpStatusCode.Undefined;
                switch (status_code)
                {
                    // Don't have login credentials.
                    case FtpStatusCode.NotLoggedIn:
                        rc = RC_BAD_LOGIN;
                        break;
                    // No connection on the other end?
                    case FtpStatusCode.Undefined:
                        rc = RC_NO_CONNECTION;
                        break;
                    // Something wrong with the name of the library.  Reuse the RC_LIBRARY_NOT_FOUND.
                    case FtpStatusCode.ActionNotTakenFileUnavailable:
                        rc = RC_LIBRARY_NOT_FOUND;
                        break;
                    // Something else happened ...
                    default:
                        rc = RC_UNKNOWN_ERROR;
                        break;
                }
            }
            // Something else happened ...
            catch (Exception)
            {
                rc = RC_UNKNOWN_ERROR;
            }

            return rc;
        }
    
    


    // "URI" is the URL to download files from
    // "username" is optional to the URI/port - this is the username to connect to the url with 
    // "password" is optional to the URI/port - this is the password for the url with
    // "Passive" if defined as true, will be a passive transfer - otherwise it will not
    // "SSL defines whether the connection is secured with the SSL ciphers or not
    // "proxyServer" is the optional proxy server to make the connection through 
    // "proxyUser" is the optional username for the proxy server's RA 
    // "proxyPwd" is the optional password for the proxy server's RA
    //
        public static int doTransfer(string URI,
                                      string localfile,
                                      string logfile = "",
                                      string username = "",
                                      string password = "",
                                      bool Download = true,
                                      bool BinaryMode = true,
                                      bool Passive = true,
                                      bool SSL = false,
                                      string proxyServer = "",
                                      string proxyUser = "",
                                      string proxyPwd = "")
        {
            // Neither password is ever added to logtext. Error lines and the rc line are appended
            // in every case, but written out only when logfile is not "".
            string logtext = "";
            int rc = RC_SUCCESS;

            if (logfile != "")
            {
                logtext += "doTransfer called with:\r\n";
                logtext += "  URI: " + URI + "\r\n";
                logtext += "  localfile: " + localfile + "\r\n";
                if (logfile != "")
                {
                    logtext += "  logfile: " + logfile + "\r\n";
                }
                if (username != "")
                {
                    logtext += "  username: " + username + "\r\n";
                }
                logtext += "  Download: " + Download.ToString() + "\r\n";
                logtext += "  BinaryMode: " + BinaryMode.ToString() + "\r\n";
                logtext += "  Passive: " + Passive.ToString() + "\r\n";
                logtext += "  SSL: " + SSL.ToString() + "\r\n";
                if (proxyServer != "")
                {
                    logtext += "  ProxyServer: " + proxyServer + "\r\n";
                    // The proxy user is logged, but its password is not.
                    logtext += "  Proxyuser: " + proxyUser + "\r\n";
                }
                logtext += "\r\n";
            }

            // Setup and transfer the file.
            FileTransfer ft = new FileTransfer();
            // There is no catch for plain ArgumentException. A URI starting with neither ftp nor
            // http, or an empty one, reaches the final catch and returns RC_UNKNOWN_ERROR.
            try
            {
                // Setup our transfer object.
                ft.SSL = SSL;
                ft.Download = Download;
                ft.BinaryMode = BinaryMode;
                ft.PassiveMode = Passive;
                ft.URI = URI;
                ft.UserID = username;
                ft.Password = password;
                ft.LocalFile = localfile;
                ft.Proxy = proxyServer;
                ft.ProxyUser = proxyUser;
                ft.ProxyPassword = proxyPwd;

                // Transfer the file from/to the target
                ft.transfer();
            }
            catch (ArgumentNullException e)
            {
                logtext += "  ERROR: " + e.ToString();
                // One of properties (user id, password, file, etc) wasn't provided.
                rc = RC_ARG_MISSING;
            }
            catch (ArgumentOutOfRangeException e)
            {
                logtext += "  ERROR: " + e.ToString();
                // One of the properties (filename, library name) probably isn't specified correctly.
                rc = RC_ARG_INVALID;
            }
            catch (AuthenticationException e)
            {
                logtext += "  ERROR: " + e.ToString();
                // Some SSL related error occurred.
                rc = RC_SSL_ERROR;
            }
            catch (FileNotFoundException e)
            {
                logtext += "  ERROR: " + e.ToString();
                rc = RC_LOCALFILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException e)
            {
                logtext += "  ERROR: " + e.ToString();
                rc = RC_DIR_NOT_FOUND;
            }
            catch (WebException e)
            {
                logtext += "  ERROR: " + e.ToString();
                try {
                    // This checks the argument as passed, not the trimmed ft.URI.
                    if (URI.StartsWith("ftp"))
                    {
                        // No response: without a proxy nothing answered, with one the proxy wasn't found (below).
                        FtpStatusCode status_code = e.Response == null && proxyServer == "" ? FtpStatusCode.Undefined : ((FtpWebResponse)e.Response).StatusCode;
                        switch (status_code)
                        {
                            // Don't have login credentials.
                            case FtpStatusCode.NotLoggedIn:
                                rc = RC_BAD_LOGIN;
                                break;
                            // No connection on the other end?
                            case FtpStatusCode.Undefined:
                                rc = RC_NO_CONNECTION;
                                break;
                            // File not found.
                            case FtpStatusCode.ActionNotTakenFileUnavailable:
                                rc = RC_REMOTEFILE_NOT_FOUND;
                                break;
                            // Something else happened ...
                            default:
                                rc = RC_UNKNOWN_ERROR;
                                break;
                        }
                    }
                    else
                    {
                        // For http(s) the reply is not examined, so every WebException becomes
                        // RC_UNKNOWN_ERROR.
                        rc = RC_UNKNOWN_ERROR;
                    }
                }
                catch (NullReferenceException exc)
                {
                    logtext += "  ERROR: " + exc.ToString();
                    // Reached through the cast of a null Response when a proxy was given: no reply
                    // at all is taken to mean the proxy was not reached.
                    rc = TransferUtilities.RC_PROXY_NOT_FOUND;
                }
                catch (Exception exc)
                {
                    // An InvalidCastException lands here when the reply is not an FtpWebResponse.
                    logtext += "  ERROR: " + exc.ToString();
                    rc = RC_UNKNOWN_ERROR;
                }
            }
            // Something else happened ...
            catch (Exception e)
            {
                logtext += "  ERROR: " + e.ToString();
                // Also reached by a malformed proxy address (UriFormatException).
                rc = RC_UNKNOWN_ERROR;
            }

            logtext += "\r\n\r\nrc=" + rc.ToString() + "\r\n"; 

            // A null logfile also enters this block. File.Delete(null) then throws and rc becomes
            // RC_LOGFILE_FAILURE.
            if (logfile != "")
            {
                try
                {
                    // The log is replaced, not appended to. Delete does nothing for a missing
                    // file, and the Exists check skips writing if the old file is still there.
                    File.Delete(logfile);
                    if (!File.Exists(logfile))
                    {
                        using (StreamWriter sw = File.CreateText(logfile))
                        {
                            sw.Write(logtext);
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.Write(e.ToString());
                    // This replaces whatever rc the transfer produced, success included.
                    rc = RC_LOGFILE_FAILURE;
                }
            }

            return rc;
        }
    }

    
}
