namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импорта данных из бинарного файла
    /// </summary>
    public interface IDataBinaryImporter : IImporter<IImportData>
    {
    }
}
