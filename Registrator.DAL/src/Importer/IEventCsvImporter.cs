namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импорта событий из CSV
    /// </summary>
    public interface IEventCsvImporter : ITextImporter<IImportEvent>
    {
    }
}
