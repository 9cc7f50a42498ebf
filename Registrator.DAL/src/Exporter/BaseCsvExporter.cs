using System;
using System.IO;
using System.Text;

namespace Registrator.DAL.Exporter 
{
    /// <summary>
    /// Базовый класс для экспортера в csv.
    /// </summary>
    /// <typeparam name="TData">Тип возвращаемых данных.</typeparam>
    public abstract class BaseCsvExporter<TData> : IBaseExporter<TData> where TData : IBaseExportData
    {
        protected const string FileExt = "csv";

        /// <summary>
        /// Null means no file is open. IsClosed and Close rely on this, and Export clears it once
        /// the writer has closed the stream.
        /// </summary>
        private FileStream fileStream;

        /// <summary>
        /// Shared timestamp for the duration properties. Each measured step resets it, so the next
        /// duration starts where the previous one ended.
        /// </summary>
        private DateTime testDataTime;

        /// <summary>
        /// Возвращает максимальное количество выводимых каналов.
        /// </summary>
        public int MaxChannelCount { get; private set; }

        /// <summary>
        /// Возвращает точность.
        /// </summary>
        public int Precision { get; private set; }

        /// <summary>
        /// Возвращает значение, которое указывает, нужен ли заголовок
        /// файла.
        /// </summary>
        public bool IsHeader { get; private set; }
        
        /// <summary>
        /// Возвращает сколько секунд займет открытие файла.
        /// </summary>
        public double OpenFileDuration { get; private set; }

        /// <summary>
        /// Возвращает сколько секунд займет преобразование данных.
        /// </summary>
        public double DataTransformDuration { get; private set; }

        /// <summary>
        /// Возвращает сколько займет сохранение файла.
        /// </summary>
        public double SaveFileDuration { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseCsvExporter{TData}"/>. 
        /// </summary>
        /// <param name="precision">Точность.</param>
        /// <param name="isHeader">Нужен ли хедер.</param>
        /// <param name="maxChannelCount">Максимальное количество каналов.</param>
        public BaseCsvExporter(int precision = 3, bool isHeader = true, int maxChannelCount = 32)
        {
            Precision = precision;
            IsHeader = isHeader;
            MaxChannelCount = maxChannelCount;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseCsvExporter{TData}"/>. 
        /// </summary>
        /// <param name="path">Путь к файлу экспорта.</param>
        /// <param name="precision">Точность.</param>
        /// <param name="isHeader">Нужен ли хедер.</param>
        /// <param name="maxChannelCount">Максимальное количество каналов.</param>
        public BaseCsvExporter(string path, int precision = 3, bool isHeader = true, int maxChannelCount = 32)
        {
            Precision = precision;
            IsHeader = isHeader;
            MaxChannelCount = maxChannelCount;
            // The file is created or truncated right away. A failure to open leaves the exporter
            // closed, so a later Export returns CsvIsClosed.
            Open(path);
        }

        /// <summary>
        /// Возвращает или задает имя файла.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Возвращает тип файла.
        /// </summary>
        public string Type => FileExt;

        /// <summary>
        /// Возвращает значения нужно ли производить экспор.
        /// </summary>      
        /// <returns>Значение, которое указывает нужно ли производить экспорт.</returns>
        public bool IsClosed() => fileStream == null;

        /// <summary>
        /// Производит открытие файла.
        /// </summary>
        ///<param name="path">Путь к файлу.</param> 
        /// <returns>Результат выполнения.</returns>
        public Jalmenex.Base.Result<bool, DALError> Open(string path = null)
        {
            try
            {
                // A null or empty path keeps the current FileName. If that is also empty,
                // File.Create throws and the catch returns CsvOpenError.
                if (!string.IsNullOrEmpty(path))
                {
                    // An extension is added only when the path has none: "report" becomes
                    // "report.csv", while "report.txt" is kept as given.
                    FileName = Path.HasExtension(path) 
                        ? path 
                        : $"{path}.{Type}";
                }

                // File.Create overwrites an existing file, truncating it to zero length.
                fileStream = File.Create(FileName);
                return new Jalmenex.Base.Result<bool, DALError>(true);
            }
            catch (Exception e)
            {
                return new Jalmenex.Base.Result<bool, DALError>(DALError.CsvOpenError, e.Message);
            }
        }

        /// <summary>
        /// Производит закрытие файла.
        /// </summary>
        /// <returns>Результат выполнения.</returns>
        public Jalmenex.Base.Result<bool, DALError> Close()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }

            return new Jalmenex.Base.Result<bool, DALError>(true);
        }

        /// <summary>
        /// Производит экспорт данных.
        /// </summary>    
        /// <param name="data">Данные.</param>
        /// <returns>Результат выполнения.</returns>
        public DALResult Export(TData data, IExportConf conf = null)
        {
            try
            {
                testDataTime = DateTime.Now;
                if (data == null || !data.IsValid)
                {
                    return new DALResult(
                        DALError.CsvWriteIncorrectDataError, 
                        "Данные на запись в файл не корректны");
                }

                // Each Open allows one Export. The writer below closes fileStream when disposed,
                // and Close then clears the field.
                if (IsClosed())
                {
                    return new DALResult(DALError.CsvIsClosed, "Файл не открыт");
                }

                // Disposing the StreamWriter flushes it and closes fileStream, so the file is
                // complete before its length is read below.
                using (var sw = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    DALResult exportResult = InnerExport(sw, data, conf);
                    if (exportResult.IsError)
                    {
                        return exportResult;
                    }
                }

                DataTransformDuration = (DateTime.Now - testDataTime).TotalSeconds;
                // Reset so that Write(string, ...) can measure closing the file and looking up its
                // size as SaveFileDuration.
                testDataTime = DateTime.Now;

                // The writer has already closed the stream, so this call only clears the field.
                Close();

                // The returned value is the file size on disk in bytes, cast to int. It includes
                // any UTF-8 preamble the writer emitted.
                var fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    return new DALResult(-1);
                }

                return new DALResult((int)fileInfo.Length);
            }
            catch (Exception e)
            {
                // Releases the file so it is not held open after a failed write.
                Close();
                return new DALResult(DALError.CsvWriteError, e.Message);
            }
        }

        /// <summary>
        /// Производит запись данных в файл.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="data">Данные.</param>
        /// <param name="conf">Конфигурация экспорта в csv</param>
        /// <returns>Результат выполнения.</returns>
        public DALResult Write(string path, TData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {
                    return new DALResult(
                        DALError.CsvWriteIncorrectDataError, 
                        "Данные на запись в файл не корректны");
                }

                // Open creates the file, and Export then writes and closes it.
                Jalmenex.Base.Result<bool, DALError> openResult = Open(path);
                if (openResult.IsError)
                {
                    return new DALResult(openResult.Error.Code, openResult.Error.Message);
                }

                DALResult exportResult = Export(data, conf);
                if (exportResult.IsError)
                {
                    return exportResult;
                }

                // testDataTime was last reset inside Export after the transform, so this covers
                // closing the file and reading its size.
                SaveFileDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                
                return exportResult;
            }
            catch (Exception e)
            {
                Close();
                return new DALResult(DALError.CsvWriteError, e.Message);
            }
        }
        
        /// <summary>
        /// Производит запись данных в поток.
        /// </summary>
        /// <param name="stream">Поток.</param>
        /// <param name="data">Данные.</param>
        /// <param name="conf">Конфигурация экспорта в csv</param>
        /// <returns>Результат выполнения.</returns>
        public DALResult Write(Stream stream, TData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {   
                    return new DALResult(
                        DALError.CsvWriteIncorrectDataError, 
                        "Данные на запись в файл не корректны");
                }

                if (String.IsNullOrEmpty(FileName))
                {
                    FileName = "data." + Type;
                }
                
                // Position is needed to count the bytes written, and a non-seekable stream cannot
                // report it. The output is therefore built in a MemoryStream first and copied
                // afterwards.
                Stream target = stream.CanSeek ? stream : new MemoryStream();
                long startPosition = target.Position;
                // The writer is only flushed and never disposed, because disposing it would close
                // target and with it the caller's stream.
                var sw = new StreamWriter(target, Encoding.UTF8);

                testDataTime = DateTime.Now;
                
                DALResult exportResult = InnerExport(sw, data, conf);

                if (exportResult.IsError)
                {
                    return exportResult;
                }
                
                DataTransformDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                // Without the flush, buffered characters would not reach target before the copy
                // and the count below.
                sw.Flush();

                if (target != stream)
                {
                    // Rewinds the buffer so CopyTo sends everything written. The buffer's Position
                    // then ends at its length.
                    target.Position = 0;
                    target.CopyTo(stream);
                }
                
                // Counts the bytes added by this call. A seekable stream at position 100 that ends
                // at 350 gives 250. For the buffer, startPosition is 0.
                return new DALResult((int)(target.Position - startPosition));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.CsvWriteError, e.Message);
            }
        }
        
        /// <summary>
        /// Производит запись данных в поток.
        /// </summary>
        /// <param name="sw">Поток.</param>
        /// <param name="data">Данные.</param>
        /// <param name="conf">Конфигурация экспорта в csv</param>
        /// <returns>Результат выполнения.</returns>
        public DALResult Write(StreamWriter sw, TData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {   
                    return new DALResult(
                        DALError.CsvWriteIncorrectDataError, 
                        "Данные на запись в файл не корректны");
                }

                // Only a name is assigned. Nothing is created on disk for writer targets.
                if (string.IsNullOrEmpty(FileName))
                {
                    FileName = "data." + Type;
                }

                testDataTime = DateTime.Now;
                
                DALResult exportResult = InnerExport(sw, data, conf);

                if (exportResult.IsError)
                {
                    return exportResult;
                }
                
                DataTransformDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                sw.Flush();
                
                // This is the absolute position of the underlying stream, not the number of bytes
                // written by this call, so earlier content in the stream is included. A
                // non-seekable stream throws here and the call returns CsvWriteError.
                return new DALResult((int)sw.BaseStream.Position);
            }
            catch (Exception e)
            {
                return new DALResult(DALError.CsvWriteError, e.Message);
            }
        }
        
        /// <summary>
        /// Конвертирует данные в формат csv.
        /// </summary>
        /// <param name="sw">Поток.</param>
        /// <param name="data">Данные.</param>
        /// <returns>Конвертированные данные.</returns>
        protected abstract DALResult Convert(StreamWriter sw, TData data);
        
        // Выполняет экспорт данных.
        private DALResult InnerExport(StreamWriter sw, TData data, IExportConf conf)
        {
            try
            {
                // Values from conf replace the exporter's settings for this export and for all
                // later ones. MaxChannelCount changes only when conf is an ICsvExportConf.
                if (conf != null)
                {
                    Precision = conf.Precision;
                    IsHeader = conf.IsHeader;
                    if (conf is ICsvExportConf)
                    {
                        MaxChannelCount = (conf as ICsvExportConf).MaxChannelCount;
                    }
                }    
                
                // Convert runs after the overrides, so a subclass sees the settings from conf.
                DALResult transformedData = Convert(sw, data);
                return transformedData;
            }
            catch (Exception e)
            {
                return new DALResult(DALError.CsvWriteError, e.Message);
            }
        }

    }   
}
