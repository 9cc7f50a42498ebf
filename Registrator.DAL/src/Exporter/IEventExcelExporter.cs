namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс экспорта событий в Excel
    /// </summary>
    public interface IEventExcelExporter : IExcelExporter<IExportEvent>
    {
    }
}
