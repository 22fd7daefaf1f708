namespace iDoctorFTP
{
    /// <summary>
    /// The encryption of the FTP connection, by the numbers of iDoctorFTPHelper's usage text.
    /// </summary>
    public enum EncryptMode
    {
        /// <summary>
        /// The numbers must match the usage text and the names must match FluentFTP's modes, so
        /// neither can change on its own.
        /// </summary>
        None = 0,
        Explicit = 1,
        Implicit = 2
    }
}
