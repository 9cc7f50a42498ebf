namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс конфигурационных данных для записи в файл
    /// </summary>
    public interface IExportConf
    {
        /// <summary>
        /// Количество знаков после разделителя в записываемых значениях
        /// </summary>
        int Precision { get; }
        /// <summary>
        /// Идентификация записи заголовка файла
        /// </summary>
        bool IsHeader { get; }
    }
}
