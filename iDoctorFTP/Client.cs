using System;
using FluentFTP;

namespace iDoctorFTP
{
    /// <summary>
    /// The iDoctor FTP client. FluentFTP speaks the protocol; the conversation
    /// (commands and replies, passwords masked) is written to the Trace.
    /// </summary>
    public class Client : FtpClient
    {
        public Client() {
            // Every FluentFTP log message goes to Trace, and its level is dropped.
            LegacyLogger = (level, message) => Trace.WriteLine(message);
        }

        /// <summary>
        /// FluentFTP numbers its modes otherwise, so they are matched by name.
        /// </summary>
        public EncryptMode EncryptionMode {
            // Each EncryptMode member needs an FtpEncryptionMode member of the same name.
            set { Config.EncryptionMode = Enum.Parse<FtpEncryptionMode>(value.ToString()); }
        }

        public FTPConnectionType DataConnectionType {
            // Only ForceActive selects active mode. Any other value, Default included, selects
            // AutoPassive.
            set { Config.DataConnectionType = (value == FTPConnectionType.ForceActive) ? FtpDataConnectionType.AutoActive : FtpDataConnectionType.AutoPassive; }
        }
    }
}
