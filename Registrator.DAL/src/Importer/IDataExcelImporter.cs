namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импорта данных из Excel
    /// </summary>
    public interface IDataExcelImporter : IImporter<IImportData>
    {
    }
}
