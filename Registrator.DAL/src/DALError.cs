namespace Registrator.DAL
{
    /// <summary>
    /// Ошибки работы с задачами
    /// </summary>
    public enum DALError
    {
        // Ошибки работы с SQLite
        DbOpenError = 1, //ошибка открытия БД
        /// <summary>
        /// Values are grouped by range: 1–11 database, 20–103 files and archives, 111–113 general,
        /// 121–162 sync and settings, 201–202 paths, 301–302 other, 401–404 USB. New members should
        /// go into the matching range.
        /// </summary>
        DbReadError = 2, //ошибка чтения БД
        DbWriteError = 3, //ошибка зааписи в БД
        DbWriteIncorrectDataError = 4, //не корректные данные для записи в БД
        DbIsClosed = 5, //контекст БД закрыт
        DbRemoveError = 6, //ошибка удаления в БД
        DbDataIsNotFound = 7, //данные не найдены в БД
        DbTransactionError = 8, //ошибка транзакции в БД
        DbDefineError = 11, //ошибка определения в БД

        // Ошибки работы с файлами
        FileNoExistError = 20, //не существует файла
        /// <summary>
        /// Each file format has its own code for the same kind of failure, so the value alone tells
        /// the caller which format failed.
        /// </summary>
        CsvOpenError = 21, //ошибка открытия csv файла
        ExcelOpenError = 22, //ошибка открытия excel файла 
        JsonOpenError = 23, //ошибка открытия файла
        CsvWriteError = 24, //ошибка записи в csv файл
        ExcelWriteError = 25, //ошибка записи в excel файл 
        JsonWriteError = 26, //ошибка записи в файл
        CsvWriteIncorrectDataError = 27, //не корректные данные для записи в csv файл
        ExcelWriteIncorrectDataError = 28, //не корректные данные для записи в excel файл 
        JsonWriteIncorrectDataError = 29, //не корректные данные для записи в файл
        /// <summary>
        /// The binary CSV codes 31–35 sit between the write codes and the read codes, so read codes
        /// start at 40.
        /// </summary>
        BinaryCsvWriteIncorrectDataError = 31,
        BinaryCsvWriteError = 32,
        BinaryCsvReadIncorrectDataError = 33,
        BinaryCsvReadError = 34,
        BinaryCsvReadNoData = 35,
        CsvReadError = 40, //ошибка чтения csv файла
        ExcelReadError = 41, //ошибка чтения excel файла
        JsonReadError = 42, //ошибка чтения файла
        ExcelParseError = 44, //Ошибка парсинга файла
        CsvReadIncorrectDataError = 43, //не корректные данные в csv файле
        ExcelReadIncorrectDataError = 44, //не корректные данные в excel файле
        JsonReadIncorrectDataError = 45, //не корректные данные в файле
        DirCreateError = 51, //ошибка создания директории
        ZipError = 61, //ошибка архиватора
        ZipWriteError = 62, //ошибка записи в архив
        ZipReadError = 63, //ошибка чтения из архива
        ZipChannelReadError = 64, //ошибка получения потока для чтения из архива
        CsvIsClosed = 71, //контекст файла закрыт
        ExcelIsClosed = 72, //контекст файла закрыт
        JsonIsClosed = 73, //контекст файла закрыт
        BinCsvIsClosed = 74, //контекст файла закрыт
        /// <summary>
        /// Codes 101–103 cover failing to detect a file type, which is a different case from a
        /// detected type that is not accepted.
        /// </summary>
        UnknownFileTypeError = 101, //неверный тип файла, ошибка определения типа файла
        UnknownImportConfError = 102, //неопределена конфигурация импорта
        UncorrectFileTypeError = 103, //некорректный тип файла

        // Ошибки работы
        ExceptionError = 111, //ошибка исключения
        DataError = 112, //не корректные данные
        NoDataError = 113, //отсутствуют данные

        // Ошибки работы синхронизации
        SyncInError = 121, //ошибка синхронизации получения файла
        SyncOutError = 122, //ошибка синхронизации отдачи файла
        SyncInPathError = 123, //некорректный путь для синхронизации получения файла
        SyncInPathExistError = 124, //не существует пути для синхронизации получения файла
        SyncOutPathError = 125, //некорректный путь для синхронизации отдачи файла
        SyncOutPathExistError = 126, //не существует пути для синхронизации отдачи файла
        SyncIsRunning = 127, //синхронизация запущена
        SyncTimerIsRunning = 128, //таймер запущен
        SyncOutCheckError = 129, //ошибка отдачи файла на проверку
        SyncPeriodError = 130, //не корректное значение периода запуска
        SettingWriteError = 141, //ошибка записи конфигурации  
        SettingWriteIncorrectDataError = 142, //некорректные данные конфигурации
        SettingReadError = 143, //ошибка чтения конфигурации
        SettingReadDatabaseError = 144,
        SettingReadIncorrectChannelDataError = 145,
        SettingReadIncorrectDeviceDataError = 146,
        SettingReadIncorrectRelayDataError = 147,
        SettingReadDirectoryError = 148, //ошибка чтения конфигурации
        SettingReadFilesError = 149, //ошибка чтения конфигурации
        BinaryWriteError = 161,
        BinaryReadError = 162,


        /// <summary>
        /// Codes 201–202 are kept apart from the sync range that starts at 121.
        /// </summary>
        PathDefineError = 201, //не определен путь
        SyncDataError = 202, //не корректные данные синхронизации

        // Прочее
        Cancel = 301, //операция прервана пользователем
        InternalError = 302, //внутрення ошибка

        // Ошибки работы с USB
        DuplicateId = 401,
        DuplicateName = 402,
        InvalidFunction = 403,
        InvalidFormat = 404

    }
}
