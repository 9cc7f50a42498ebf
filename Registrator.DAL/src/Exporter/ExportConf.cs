namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Base export settings; the values are stored as given and are not validated against the
    /// documented 0–5 range.
    /// </summary>
    public class ExportConf : IExportConf
    {
        #region Свойства

        /// <summary>
        /// Точность вывода значения.
        /// </summary>
        public int Precision { get; }

        /// <summary>
        /// Добавлять ли заголовок
        /// </summary>
        public bool IsHeader { get; }
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="precision">Точность вывода (0 - 5)</param>
        /// <param name="isHeader">Добавлять ли заголовок</param>
        public ExportConf(int precision = 3, bool isHeader = true)
        {
            // Precision is not clamped; an out-of-range value is passed on to the exporters
            // unchanged.
            Precision = precision;
            IsHeader = isHeader;
        }
        #endregion
    }

    public class CsvExportConf : ExportConf, ICsvExportConf
    {
        #region Свойства

        /// <summary>
        /// Количество каналов
        /// </summary>
        public int MaxChannelCount { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="precision">Точность вывода (0 - 5)</param>
        /// <param name="isHeader">Добавлять ли заголовок</param>
        /// <param name="maxChannelCount">Количество каналов</param>
        public CsvExportConf(int precision = 3, bool isHeader = true, int maxChannelCount = 32) :
            base(precision, isHeader)
        {
            // Defaults to 32 channels when the caller does not give a count.
            MaxChannelCount = maxChannelCount;
        }

        #endregion
    }

    public class ExcelExportConf : ExportConf, IExcelExportConf
    {
        #region Свойства

        /// <summary>
        /// Пароль доступа
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Закрывать ли доступ
        /// </summary>
        public bool IsProtect { get; }

        /// <summary>
        /// Проставлять ли стили
        /// </summary>
        public bool IsStyle { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="password">Пароль доступа</param>
        /// <param name="precision">Точность вывода (0 - 5)</param>
        /// <param name="isHeader">Добавлять ли заголовок</param>
        /// <param name="isProtect">Закрывать ли доступ</param>
        /// <param name="isStyle">Проставлять ли стили</param>
        public ExcelExportConf(string password, int precision = 3, bool isHeader = true,
            bool isProtect = true, bool isStyle = true) :
            base(precision, isHeader)
        {
            // The password is stored as given; IsProtect decides whether it is used at all.
            Password = password;
            IsProtect = isProtect;
            IsStyle = isStyle;
        }

        #endregion
    }


    /// <summary>
    /// Wraps any export settings together with an archive password; an empty password is the
    /// default.
    /// </summary>
    public class ZipExportConf<T> : IZipExportConf<T> where T : IExportConf
    {
        #region Свойства

        /// <summary>
        /// Настройка экспорта
        /// </summary>
        public T Conf { get; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; }
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="conf">Настройка экспорта</param>
        /// <param name="password">Пароль</param>
        public ZipExportConf(T conf, string password = "")
        {
            Conf = conf;
            Password = password;
        }
        #endregion
    }
}
