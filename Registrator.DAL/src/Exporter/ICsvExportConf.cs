namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс конфигурационных данных для записи в csv
    /// </summary>
    public interface ICsvExportConf : IExportConf
    {
        /// <summary>
        /// Максимальное количество канала для записи в csv
        /// </summary>
        int MaxChannelCount { get; }
    }
}
