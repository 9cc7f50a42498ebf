namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// T is not declared covariant, so an IZipExportConf of a narrower conf type cannot be passed
    /// where IZipExportConf&lt;IExportConf&gt; is expected, as in IZipExporter.Export and
    /// ISdDataSyncConf.ZipExportConf.
    /// </summary>
    public interface IZipExportConf<T> where T : IExportConf
    {
        /// <summary>
        /// Объект настроек эксорта для файлов в архиве. 
        /// </summary>
        T Conf { get; }
        /// <summary>
        /// Пароль для архива.
        /// </summary>
        string Password { get; }
    }
}
