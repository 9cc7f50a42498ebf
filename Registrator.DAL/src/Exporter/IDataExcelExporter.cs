namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс экспорта данных в Excel
    /// </summary>
    public interface IDataExcelExporter : IExcelExporter<IExportData>
    {
    }
}
