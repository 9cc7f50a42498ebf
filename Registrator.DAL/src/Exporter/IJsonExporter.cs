namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс экспорта данных в JSON
    /// </summary>
    public interface IJsonExporter : ITextExporter<IExportData>
    {
    }
}
