namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс конфигурационных данных для записи в excel
    /// </summary>
    public interface IExcelExportConf : IExportConf
    {
        /// <summary>
        /// Пароль на открытие или редактирование файла
        /// </summary>
        string Password { get; }
        /// <summary>
        /// Защита файла паролем
        /// </summary>
        bool IsProtect { get; }
        /// <summary>
        /// Стилизация файла
        /// </summary>
        bool IsStyle { get; }
    }
}
