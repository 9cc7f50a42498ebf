namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импорта событий из Excel
    /// </summary>
    public interface IEventExcelImporter : IImporter<IImportEvent>
    {
    }
}
