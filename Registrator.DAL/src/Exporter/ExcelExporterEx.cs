using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Класс экспорта данных регистратора в Excel формат
    /// </summary>
    public sealed class ExcelExporterEx : DataExcelExporter, IExcelExporterEx
    {
        /// <summary>
        /// This field is never assigned here; event rows are taken from the IExportDataEx passed to
        /// Convert instead.
        /// </summary>
        private IExportEvent events;
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="registratorInfo">Данные регистратора</param>
        /// <param name="precision">Точность вывода значения.</param>
        /// <param name="isFirstInfoPage">Выводить цифровой регистратор на отдельную страницу</param>
        /// <param name="isHeader">true - Выводить заголовок. По умолчанию выводить заголовок.</param>
        /// <param name="isStyle">
        /// true - Использовать стилизацию таблицы. По умолчанию стили используются.
        /// Внимание!!! Так же следует учитывать, что в случае использования стилизации количество выгружаемых строк равно 100000,
        /// в противном случае 1048576.
        /// </param>
        public ExcelExporterEx(IRegistratorInfo registratorInfo,
                               int precision = 3,
                               bool isFirstInfoPage = false,
                               bool isHeader = true,
                               bool isStyle = true)
            : base(registratorInfo, precision, isFirstInfoPage, isHeader, isStyle)
        { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="registratorInfo">Данные регистратора</param>
        /// <param name="path">Путь к файлу</param>
        /// <param name="precision">Точность вывода значения.</param>
        /// <param name="isFirstInfoPage">Выводить цифровой регистратор на отдельную страницу</param>
        /// <param name="isHeader">true - Выводить заголовок. По умолчанию выводить заголовок.</param>
        /// <param name="isStyle">
        /// true - Использовать стилизацию таблицы. По умолчанию стили используются.
        /// Внимание!!! Так же следует учитывать, что в случае использования стилизации количество выгружаемых строк равно 100000,
        /// в противном случае 1048576.
        /// </param>
        public ExcelExporterEx(IRegistratorInfo registratorInfo,
                               string path,
                               int precision = 3,
                               bool isFirstInfoPage = false,
                               bool isHeader = true,
                               bool isStyle = true)
            : base(registratorInfo, path, precision, isFirstInfoPage, isHeader, isStyle)
        { }
        #endregion

        #region Override методы

        /// <summary>
        /// Записывает данный эксель файл 
        /// </summary>
        /// <param name="data">Данные для записи</param>
        /// <param name="conf">Настройки для записи</param>
        /// <param name="path">Путь к директории вывода файла</param>
        /// <returns>Результат выполнения</returns>
        public DALResult Write(string path, IExportDataEx data, IExportConf conf)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The workbook is built fully in memory first, so no file is created or
                    // overwritten when the export fails.
                    DALResult result = Write(stream, data, conf);
                    if (result.IsError)
                    {
                        return result;
                    }

                    // A path without an extension gets the exporter type appended, for example
                    // "report" becomes "report.xlsx" when Type is xlsx.
                    FileName = Path.HasExtension(path) ? path : $"{path}.{Type}";
                    stream.SaveFile(FileName, FileMode.Create);
                    return result;
                }
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.ExcelWriteError, ex.Message);
            }
            finally
            {
                // Close runs on every exit path, including early error returns and exceptions.
                Close();
            }
        }

        /// <summary>   
        /// Записывает данный эксель файл в поток.
        /// </summary>
        /// <param name="stream">Поток записи</param>
        /// <param name="data">Данные для записи</param>
        /// <param name="conf">Настройки для записи</param>
        /// <returns>Результат выполнения</returns>
        public DALResult Write(Stream stream, IExportDataEx data, IExportConf conf)
        {
            try
            {
                // When only a stream is written, a default file name is set so code that reads
                // FileName later still has one.
                if (string.IsNullOrEmpty(FileName))
                {
                    FileName = $"data.{Type}";
                }

                doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook);

                DALResult result = Export(data, conf);

                if (result.IsError)
                {
                    return result;
                }

                stream.Flush();
                // The stream position after the flush is returned as the result value, which is
                // the byte count when writing started at position 0.
                return new DALResult((int)stream.Position);

            }
            catch (Exception ex)
            {
                return new DALResult(DALError.ExcelWriteError, ex.Message);
            }
        }


        /// <summary>
        /// Записывает данные в книгу
        /// </summary>
        /// <param name="workbookPart">Рабочее поле</param>
        /// <param name="sheets">Шаблон страницы</param>
        /// <param name="hexConvertedPassword">Пароль для доступа к файлу</param>
        /// <param name="stylesPart">Стиль файла</param>
        /// <param name="data">Экспортируемые данные</param>
        /// <returns>Результат выполнения</returns>
        protected override DALResult Convert(WorkbookPart workbookPart,
                                             Sheets sheets,
                                             string hexConvertedPassword,
                                             WorkbookStylesPart stylesPart,
                                             IExportData data)
        {
            // Measurement sheets are prepared and written before the event sheet, so the events
            // sheet comes last in the workbook.
            var sheetChannels = Prepare(data);

            FillData(workbookPart, sheets, hexConvertedPassword, stylesPart, sheetChannels);

            Worksheet worksheet = InsertWorksheet(workbookPart, sheets, "События", true, false).Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();

            if (!IsFirstInfoPageVisible)
            {
                // Construct header
                if (IsHeader)
                {
                    sheetData.Append(ConstructInfoHeaderRow(stylesPart));
                }

                // Construct row
                Row row = ConstructRow(registratorInfo, stylesPart);
                sheetData.Append(row);
            }

            if (IsHeader)
            {
                sheetData.Append(ConstructEventHeaderRow(stylesPart));
            }
            // Append rows
            var eventDatas = (data as IExportDataEx)?.EventData;
            if (eventDatas != null)
            {
                foreach (IEventData item in eventDatas)
                {
                    Row row = ConstructRow(item, stylesPart);
                    sheetData.Append(row);
                }
            }

            worksheet.Save();


            // Защищает страницу но не предоставляет доступ к страницам через Перейти на лист
            if (IsProtect)
            {
                // The same protection as the measurement sheets; it is applied only after the rows
                // are saved, so the row writing is not affected.
                SheetProtection shp = new SheetProtection() { Sheet = true, Objects = true, Scenarios = true, Password = hexConvertedPassword };
                worksheet.InsertAfter(shp, sheetData);
            }

            workbookPart.Workbook.Save();

            return new DALResult(1);
        }
        #endregion

        #region Методы

        #region Создание объектов таблицы
        /// <summary>
        /// Возвращает столбцы EXCEL таблицы
        /// </summary>
        /// <returns>Возвращает столбцы EXCEL таблицы</returns>
        protected override Columns GetColumns()
        {
            // This layout has six columns, because this exporter's event table leaves out the user
            // identifier column.
            return new Columns(new OpenXmlElement[]
            {
                 new Column{ Min = 1, Max = 1, Width = 16, CustomWidth = true },
                 new Column{ Min = 2, Max = 2, Width = 34, CustomWidth = true },
                 new Column{ Min = 3, Max = 5, Width = 32, CustomWidth = true },
                 new Column{ Min = 6, Max = 6, Width = 34, CustomWidth = true}
             });
        }

        /// <summary>
        /// Конструирует заголовок таблицы событий.
        /// </summary>
        /// <param name="stylesPart">
        /// Части стилей, для созадния заголовка без форматирования необходимо передать null.
        /// </param>
        /// <returns>Заголовок таблицы событий.</returns>
        private Row ConstructEventHeaderRow(WorkbookStylesPart stylesPart)
        {
            var CellValue = CellValues.String;

            if (stylesPart == null)
            {
                return new Row(
                    ConstructHeaderCell("Время"),
                    ConstructHeaderCell("Сообщение"),
                    ConstructHeaderCell("Тип события"),
                    ConstructHeaderCell("Категория события"),
                    ConstructHeaderCell("Номер канала"),
                    ConstructHeaderCell("Имя пользователя")
                    );
            }

            // The header style index is taken from the end of CellFormats, as in the event
            // exporter, so it depends on the order of appended styles.
            uint counter = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);

            return new Row(
                ConstructHeaderCell("Время", CellValue, counter),
                ConstructHeaderCell("Сообщение", CellValue, counter),
                ConstructHeaderCell("Тип события", CellValue, counter),
                ConstructHeaderCell("Категория события", CellValue, counter),
                ConstructHeaderCell("Номер канала", CellValue, counter),
                ConstructHeaderCell("Имя пользователя", CellValue, counter)
                );
        }

        /// <summary>
        /// Конструирует строку событий.
        /// </summary>
        /// <param name="data">Данные события.</param>
        /// <param name="stylesPart">
        /// Части стилей, для созадния строки без форматирования необходимо передать null.
        /// </param>
        /// <returns>Строка события.</returns>
        private Row ConstructRow(IEventData data, WorkbookStylesPart stylesPart)
        {
            DateTime time = new DateTime(data.DateTime);

            if (stylesPart == null)
            {
                return new Row(
                    ConstructCell(time.ToTimeString()),
                    ConstructCell(data.Value),
                    ConstructCell($"{data.EventType}", CellValues.Number),
                    ConstructCell($"{data.EventCategory}", CellValues.Number),
                    ConstructCell(data.ChannelNumber > 0 ? $"{data.ChannelNumber}" : "", CellValues.Number),
                    ConstructCell($"{data.UserName}")
                );
            }

            // The last cell format is for data cells and the one three before it is for time
            // cells; both are counted from the end of the style list.
            uint counter = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            return new Row(
                ConstructTimeCell(time, counter - 3),
                ConstructCell(data.Value, counter),
                ConstructCell($"{data.EventType}", CellValues.Number, counter),
                ConstructCell($"{data.EventCategory}", CellValues.Number, counter),
                ConstructCell(data.ChannelNumber > 0 ? $"{data.ChannelNumber}" : "", CellValues.Number, counter),
                ConstructCell($"{data.UserName}", counter)
            );
        }
        #endregion
        #endregion
    }
}
