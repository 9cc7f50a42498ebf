namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс экспорта событий в CSV
    /// </summary>
    public interface IEventCsvExporter : ITextExporter<IExportEvent>
    {
    }
}
