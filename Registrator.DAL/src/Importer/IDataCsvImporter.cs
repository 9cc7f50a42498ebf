namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импорта данных из CSV
    /// </summary>
    public interface IDataCsvImporter : ITextImporter<IImportData>
    {
    }
}
