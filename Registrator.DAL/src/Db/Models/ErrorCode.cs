namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Код ошибки
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// Ошибка открытия базы данных
        /// </summary>
        public const int DB_OPEN_ERROR = 1;
        /// <summary>
        /// Ошибка чтения из базы данных
        /// </summary>
        public const int DB_READ_ERROR = 2;
        /// <summary>
        /// Ошибка записи в базу данных
        /// </summary>
        public const int DB_WRITE_ERROR = 3;
        /// <summary>
        /// Записываемые данные некорректны
        /// </summary>
        public const int DB_WRITE_INCORRECT_DATA_ERROR = 4;
        /// <summary>
        /// База данных закрыта
        /// </summary>
        public const int DB_IS_CLOSED = 5;
        /// <summary>
        /// Ошибка удаления из базы данных
        /// </summary>
        public const int DB_REMOVE_ERROR = 6;
        /// <summary>
        /// Данные по идентификатору в базе данных не найдены
        /// </summary>
        public const int DB_DATA_IS_NOT_FOUND = 7;
        /// <summary>
        /// Ошибка транзакции в базе данных
        /// </summary>
        public const int DB_TRACTACTION_ERROR = 8;
        /// <summary>
        /// Прочая ошибка
        /// </summary>
        public const int ERROR = 9;

        /// <summary>
        /// Сообщение записываемые данные некорректны
        /// </summary>
        public const string DB_WRITE_INCORRECT_DATA_MSG = "Данные на запись в базу данных не корректны.";
        /// <summary>
        /// Сообщение база данных закрыта
        /// </summary>
        public const string DB_CLOSED_MSG = "База данных закрыта.";
        /// <summary>
        /// База данных {0} закрыта
        /// </summary>
        public const string DB_NAME_CLOSED_MSG = "База данных {0} закрыта.";
        /// <summary>
        /// Сообщение Запись с идентификатором в базе данных не найдена
        /// </summary>
        public const string DB_DATA_IS_NOT_FOUND_MSG = "Запись с идентификатором {0} в базе данных не найдена.";


        /// <summary>
        /// Не существует файла с именем {0}
        /// </summary>
        public const string FILE_NO_EXIST_ERROR_MSG = "Не существует файла с именем {0}";
        /// <summary>
        /// Файл не открыт
        /// </summary>
        public const string FILE_OPEN_ERROR_MSG = "Файл не открыт";
        /// <summary>
        /// Данные на запись в файл не корректны
        /// </summary>
        public const string FILE_WRITE_INCORRECT_DATA_MSG = "Данные на запись в файл не корректны";
        /// <summary>
        /// Ошибка создания директории
        /// </summary>
        public const string DIR_CREATE_ERROR_MSG = "Ошибка создания директории";
        /// <summary>
        /// Переданный путь не корректен или директория не доступна
        /// </summary>
        public const string DIR_ERROR_MSG = "Не корректная директории или нет доступа к директории";
        /// <summary>
        /// Ошибка определения типа файла
        /// </summary>
        public const string UNKNOWN_FILE_TYPE_ERROR_MSG = "Ошибка определения типа файла";
        /// <summary>
        /// Не определена конфигурация импорта
        /// </summary>
        public const string UNKNOWN_IMPORT_CONF_ERROR_MSG = "Не определена конфигурация импорта";
        /// <summary>
        /// Некорректный тип файла
        /// </summary>
        public const string UNCORRECT_FILE_TYPE_ERROR_MSG = "Некорректный тип файла";

        /// <summary>
        /// Не определен импортер
        /// </summary>
        public const string ZIP_IMPORTER_ERROR_MSG = "Importer is undefined";
        /// <summary>
        /// Не определен поток для чтения
        /// </summary>
        public const string ZIP_STREAM_ERROR_MSG = "Stream is undefined";
        /// <summary>
        /// Неверный путь для чтения или записи
        /// </summary>
        public const string ZIP_PATH_ERROR_MSG = "Не корректный путь";
        /// <summary>
        /// Нет записей для записи в архив
        /// </summary>
        public const string ZIP_EMPTY_ENTRY_ERROR_MSG = "В архив ни один файл не добавлен";
        /// <summary>
        /// Не корректное имя записи (название файла)
        /// </summary>
        public const string ZIP_WRITE_ERROR_MSG = "Не корректное имя файла";
        
        /// <summary>
        /// Не корректные данные
        /// </summary>
        public const string DATA_ERROR_MSG = "Не корректные данные";
        /// <summary>
        /// Отсутствуют данные
        /// </summary>
        public const string NO_DATA_ERROR_MSG = "Отсутствуют данные";
        /// <summary>
        /// Отсутствуют данные конфигурации каналов
        /// </summary>
        public const string NO_CHANNEL_DATA_ERROR_MSG = "Отсутствуют данные конфигурации каналов";
        /// <summary>
        /// Отсутствуют данные конфигурации устройств
        /// </summary>
        public const string NO_DEVICE_DATA_ERROR_MSG = "Отсутствуют данные конфигурации устройств";
        /// <summary>
        /// Отсутствуют данные конфигурации реле
        /// </summary>
        public const string NO_RELAY_DATA_ERROR_MSG = "Отсутствуют данные конфигурации реле";

        /// <summary>
        /// Не инициализированы базы данных конфигураций
        /// </summary>
        public const string NO_DATABASE_ERROR_MSG = "Не инициализированы базы данных конфигураций";

        /// <summary>
        /// Не правильно заполнен путь для синхронизации
        /// </summary>
        public const string SYNC_IN_PATH_ERROR_MSG = "Не корректный путь";
        /// <summary>
        /// Не существует указанный путь для синхронизации
        /// </summary>
        public const string SYNC_IN_PATH_EXIST_ERROR_MSG = "Не существует директория";
        /// <summary>
        /// Не корректно задан период синхронизации
        /// </summary>
        public const string SYNC_IN_PERIOD_ERROR_MSG = "Не корректный период";

        /// <summary>
        /// Не правильно заполнен путь для синхронизации
        /// </summary>
        public const string SYNC_OUT_PATH_ERROR_MSG = "Не корректный путь";
        /// <summary>
        /// Не существует указанный путь для синхронизации
        /// </summary>
        public const string SYNC_OUT_PATH_EXIST_ERROR_MSG = "Не существует директория";

        /// <summary>
        /// синхронизация запущена
        /// </summary>
        public const string SYNC_IS_RUNNING_MSG = "Синхронизация уже запущена";
    }

    /// <summary>
    /// Коды ошибок базы данных в виде перечисления (значения — коды ErrorCode)
    /// </summary>
    public enum DbErrorEnum
    {
        Open = ErrorCode.DB_OPEN_ERROR,
        Sql = ErrorCode.DB_READ_ERROR,
        Write = ErrorCode.DB_WRITE_ERROR,
        Other = ErrorCode.DB_WRITE_INCORRECT_DATA_ERROR,
        Closed = ErrorCode.DB_IS_CLOSED,
        NotFind = ErrorCode.DB_DATA_IS_NOT_FOUND
    }
}
