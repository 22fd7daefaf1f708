namespace iDoctorFTP
{
    /// <summary>
    /// How the data connections are made.
    /// </summary>
    public enum FTPConnectionType
    {
        /// <summary>
        /// In Client.DataConnectionType, anything but ForceActive means passive.
        /// </summary>
        Default,        // passive
        ForceActive     // active
    }
}
