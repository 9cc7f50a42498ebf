namespace Registrator.DAL
{
    /// <summary>
    /// Расширения файлов
    /// </summary>
    public static class FileExtType
    {
        /// <summary>
        /// Excel
        /// </summary>
        public const string Excel = "xlsx";
        /// <summary>
        /// CSV
        /// </summary>
        public const string Csv = "csv";
        /// <summary>
        /// ZIP
        /// </summary>
        public const string Zip = "zip";

        /// <summary>
        /// Binary
        /// </summary>
        public const string Bin = "bin";
    }
}
