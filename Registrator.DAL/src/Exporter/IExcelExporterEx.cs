namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи в excel файл, с дополнительными параметрами
    /// </summary>
    public interface IExcelExporterEx : IDataExcelExporter, IExcelExporter<IExportData>
    {
        /// <summary>
        /// These overloads take IExportDataEx, which adds event data to the workbook alongside the
        /// channel data.
        /// </summary>
        DALResult Write(string path, IExportDataEx data, IExportConf conf);
        DALResult Write(System.IO.Stream stream, IExportDataEx data, IExportConf conf);
    }
}
