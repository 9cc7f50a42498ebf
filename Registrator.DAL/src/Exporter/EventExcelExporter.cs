using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;


namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Класс экспорта данных регистратора в Excel формат
    /// </summary>
    public sealed class EventExcelExporter : BaseExcelExporter<IExportEvent>, IEventExcelExporter
    {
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
        public EventExcelExporter(IRegistratorInfo registratorInfo,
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
        public EventExcelExporter(IRegistratorInfo registratorInfo,
                                  string path, 
                                  int precision = 3, 
                                  bool isFirstInfoPage = false, 
                                  bool isHeader = true, 
                                  bool isStyle = true)
            : base(registratorInfo, path, precision, isFirstInfoPage, isHeader, isStyle)
        { }
        #endregion

        protected override DALResult Convert(WorkbookPart workbookPart,
                                             Sheets sheets,
                                             string hexConvertedPassword,
                                             WorkbookStylesPart stylesPart,
                                             IExportEvent data)
        {

            // Events always go to their own sheet named "События", separate from any measurement
            // sheets.
            Worksheet worksheet = InsertWorksheet(workbookPart, sheets, "События", true, false).Worksheet;

            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            // When the registrator info is not on its own first page, it is repeated here at the
            // top of the event sheet, above the event table.
            if (!IsFirstInfoPageVisible)
            {
                // Construct header
                if (IsHeader)
                {
                    sheetData.Append(ConstructInfoHeaderRow(stylesPart));
                }

                // Construct row
                Row row = base.ConstructRow(registratorInfo, stylesPart);
                sheetData.Append(row);
            }

            if (IsHeader)
            {
                sheetData.Append(ConstructEventHeaderRow(stylesPart));
            }
            // Append rows
            foreach (IEventData item in data.EventData)
            {
                Row row = ConstructRow(item, stylesPart);
                sheetData.Append(row);
            }
            worksheet.Save();
            

            // Защищает страницу но не предоставляет доступ к страницам через Перейти на лист
            if (IsProtect)
            {
                // Protection is inserted after SheetData because the OpenXML schema requires
                // sheetProtection to follow sheetData in the worksheet element order.
                SheetProtection shp = new SheetProtection() { Sheet = true, Objects = true, Scenarios = true, Password = hexConvertedPassword };
                worksheet.InsertAfter(shp, sheetData);
            }

            workbookPart.Workbook.Save();

            return new DALResult(1);
        }

        #region Методы

        #region Создание объектов таблицы
        /// <summary>
        /// Возвращает столбцы EXCEL таблицы
        /// </summary>
        /// <returns>Возвращает столбцы EXCEL таблицы</returns>
        protected override Columns GetColumns()
        {
            // Wider precision makes values longer, so columns 2 to 5 grow by half the precision;
            // for example, a precision of 3 gives a width of 31.
            int additionalWidth = Precision / 2;

            return new Columns(new OpenXmlElement[]
            {
                new Column{ Min = 1, Max = 1, Width = 16, CustomWidth = true },
                new Column{ Min = 2, Max = 5, Width = 30 + additionalWidth, CustomWidth = true },
                new Column{ Min = 6, Max = 7, Width = 30, CustomWidth = true }
            });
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

            // A null styles part yields plain cells with no style index, for workbooks written
            // without styling.
            if (stylesPart == null)
            {
                return new Row(
                             ConstructCell(time.ToTimeString()),
                             ConstructCell(data.Value),
                             ConstructCell($"{data.EventType}", CellValues.Number),
                             ConstructCell($"{data.EventCategory}", CellValues.Number),
                             ConstructCell(data.ChannelNumber > 0 ? $"{data.ChannelNumber}" : "", CellValues.Number),
                             ConstructCell($"{data.UserId}", CellValues.Number),
                             ConstructCell($"{data.UserName}")
                         );
            }

            // Style indexes are counted from the end of CellFormats: the last format is used for
            // data cells and the one three before it for the time cell. This depends on the order
            // in which the styles were appended.
            uint counter = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            return new Row(
                             ConstructTimeCell(time, counter - 3),
                             ConstructCell(data.Value, counter),
                             ConstructCell($"{data.EventType}", CellValues.Number, counter),
                             ConstructCell($"{data.EventCategory}", CellValues.Number, counter),
                             ConstructCell(data.ChannelNumber > 0 ? $"{data.ChannelNumber}" : "", CellValues.Number, counter),
                             ConstructCell($"{data.UserId}", CellValues.Number, counter),
                             ConstructCell($"{data.UserName}", counter)
                         );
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
                     ConstructHeaderCell("Идентификатор пользователя"),
                     ConstructHeaderCell("Имя пользователя")
                     );
            }

            // The header style is the second-to-last cell format, so any format appended after it
            // shifts this index.
            uint counter = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);

            return new Row(
                     ConstructHeaderCell("Время", CellValue, counter),
                     ConstructHeaderCell("Сообщение", CellValue, counter),
                     ConstructHeaderCell("Тип события", CellValue, counter),
                     ConstructHeaderCell("Категория события", CellValue, counter),
                     ConstructHeaderCell("Номер канала", CellValue, counter),
                     ConstructHeaderCell("Идентификатор пользователя", CellValue, counter),
                     ConstructHeaderCell("Имя пользователя", CellValue, counter)
                     );
        }
        #endregion
        #endregion
    }
}
