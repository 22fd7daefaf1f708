namespace iDoctorFTPHelper
{
    /// <summary>
    /// The actions of the input file, by the number that starts each line.
    /// </summary>
    enum FTPAction
    {
        /// <summary>
        /// These values are the leading numbers of input lines, so renumbering them changes what
        /// each line does.
        /// </summary>
        DownloadFile = 0,
        UploadFile = 1
    }
}
