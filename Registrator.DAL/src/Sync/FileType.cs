namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Values are combinable flags: excel_csv 3 is excel|csv, excel_zip 5 is excel|zip_csv, and all
    /// is 1|2|4 = 7.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Zero, so a HasFlag(none) test is always true.
        /// </summary>
        none = 0,
        excel = 1,
        csv = 2,
        excel_csv = 3,
        zip_csv = 4,
        excel_zip = 5,
        /// <summary>
        /// Include csv, zip_csv and excel files.
        /// </summary>
        all = excel | csv | zip_csv
    }
}
