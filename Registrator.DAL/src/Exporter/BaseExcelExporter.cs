/*
 * Builds an .xlsx workbook with the Open XML SDK, either straight into a file or into a stream,
 * and measures how long each stage takes. Export and the Write overloads share the doc field: Open
 * or Write(Stream) creates the package, then InnerExport adds the workbook part, the styles
 * (CreateStyle) and a leading info sheet (FillFirstPage). After that the subclass's Convert adds
 * the data sheets, and Close disposes the package so that it is written out. Row builders locate
 * their cell formats by their position in the stylesheet, so the order in which CreateStyle
 * appends formats is a contract.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Registrator.DAL.Db.Models;
using Jalmenex.Base.Extensions;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Base for typed exporters: a subclass supplies Convert and may override GetColumns, and the
    /// caller supplies data through Export or Write.
    /// </summary>
    public abstract class BaseExcelExporter<TData> : IExcelExporter<TData>
        where TData : IBaseExportData
    {
        protected const string FileExt = "xlsx";
        /// <summary>
        /// The open package; null means closed, and IsClosed, Close and Export all rely on that.
        /// </summary>
        protected internal SpreadsheetDocument doc;
        /// <summary>
        /// Device details written into the last row of the info sheet by ConstructRow.
        /// </summary>
        protected internal IRegistratorInfo registratorInfo;
        /// <summary>
        /// Written as the first value of the settings row on the info sheet.
        /// </summary>
        protected internal int version = 1;

        /// <summary>
        /// Timestamp reset at the start of each timed stage; each duration property is the gap to
        /// it in seconds.
        /// </summary>
        private DateTime testDataTime;

        /// <summary>
        /// Called after the info sheet has been appended, so sheets added here follow it;
        /// stylesPart is null when IsStyle is false.
        /// </summary>
        protected abstract DALResult Convert(WorkbookPart workbookPart, Sheets sheets, string hexConvertedPassword, WorkbookStylesPart stylesPart, TData data);

        #region реализация свойств и методов интерфейса

        #region свойства

        /// <summary>
        /// These settings are read when the workbook is built, and Export and InnerExport can
        /// overwrite them from the conf passed in.
        /// </summary>
        public int Precision { get; set; }
        public bool IsHeader { get; set; }
        public bool IsTest { get; set; }
        public bool IsProtect { get; set; }
        public bool IsStyle { get; set; }
        public string Password { get; set; }
        public bool IsFirstInfoPageVisible { get; set; }

        /// <summary>
        /// Seconds spent creating the package; only Write(Stream) sets it.
        /// </summary>
        public double OpenFileDuration { get; private set; }

        /// <summary>
        /// Seconds from validation to the end of InnerExport, set only when the export succeeds.
        /// </summary>
        public double DataTransformDuration { get; private set; }

        /// <summary>
        /// Seconds spent in Close, the step that writes the package out.
        /// </summary>
        public double SaveFileDuration { get; private set; }

        #region конструкторы

        public BaseExcelExporter(IRegistratorInfo registratorInfo, int precision = 3,
            bool isFirstInfoPage = false, bool isHeader = true, bool isStyle = true)
        {
            this.registratorInfo = registratorInfo;
            this.Precision = precision;
            this.IsFirstInfoPageVisible = isFirstInfoPage;
            this.IsHeader = isHeader;
            this.IsProtect = true;
            this.IsStyle = isStyle;
            this.IsTest = false;
        }
        /// <summary>
        /// Same defaults as the other constructor, but it also creates the file at once; the result
        /// of Open is not checked here.
        /// </summary>
        public BaseExcelExporter(IRegistratorInfo registratorInfo, string path,
            int precision = 3, bool isFirstInfoPage = false, bool isHeader = true, bool isStyle = true)
        {
            this.registratorInfo = registratorInfo;
            this.Precision = precision;
            this.IsFirstInfoPageVisible = isFirstInfoPage;
            this.IsHeader = isHeader;
            this.IsProtect = true;
            this.IsStyle = isStyle;
            IsTest = false;

            this.Open(path);
        }
        #endregion
        #endregion
        #region методы

        #region открытие-закрытие

        public string FileName { get; set; }
        public string Type => FileExt;


        public bool IsClosed()
        {
            return doc == null;
        }
        /// <summary>
        /// An extensionless path gets ".xlsx" appended ("report" becomes "report.xlsx"), while a
        /// path with any extension is kept unchanged; any exception is turned into an
        /// ExcelOpenError result instead of being thrown.
        /// </summary>
        public Jalmenex.Base.Result<bool, DALError> Open(string path = null)
        {
            try
            {
                FileName = Path.HasExtension(path) ? path: $"{path}.{Type}";
                doc = SpreadsheetDocument.Create(FileName, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
                return new Jalmenex.Base.Result<bool, DALError>(true);
            }
            catch (Exception e)
            {
                return new Jalmenex.Base.Result<bool, DALError>(DALError.ExcelOpenError, e.Message);
            }
        }
        /// <summary>
        /// Safe to call repeatedly: it only acts when doc is set, and it nulls doc afterwards so
        /// that IsClosed reports true.
        /// </summary>
        public Jalmenex.Base.Result<bool, DALError> Close()
        {
            if (doc != null)
            {
                doc.Close();
                doc.Dispose();
                doc = null;
            }
            return new Jalmenex.Base.Result<bool, DALError>(true);
        }
        #endregion
        #region основные операции

        /// <summary>
        /// The conf is applied before the checks, so Password, IsProtect and IsStyle are already
        /// changed even if validation fails. The early returns for bad data or a closed document
        /// leave doc as it is; on every other path doc is closed before returning. On success, the
        /// result carries the size in bytes of the file named FileName, or -1 if no such file
        /// exists.
        /// </summary>
        public DALResult Export(TData data, IExportConf conf = null)
        {
            try
            {
                if (conf is IExcelExportConf)
                {
                    var excelConf = conf as IExcelExportConf;
                    Password = excelConf.Password;
                    IsProtect = excelConf.IsProtect;
                    IsStyle = excelConf.IsStyle;
                }

                // Starts the data-transform timer; this overrides the timestamp set in
                // Write(Stream).
                testDataTime = DateTime.Now;
                if (data == null || !data.IsValid)
                    return new DALResult(DALError.DataError, "Не корректные данные");
                if (IsClosed())
                    return new DALResult(DALError.ExcelIsClosed, "Файл не открыт");

                var result = InnerExport(data, conf);
                if (result.IsError)
                {
                    // Closing here releases the package even when the subclass fails, so a later
                    // Open or Write starts from a clean state.
                    Close();
                    return result;
                }
                DataTransformDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                // Disposing the package is what writes it to its file or stream, which is why this
                // step is timed as the save.
                Close();
                SaveFileDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;

                var fi = new FileInfo(FileName);
                if (!fi.Exists)
                    return new DALResult(-1);

                return new DALResult((int) fi.Length);
            }
            catch (Exception exp)
            {
                return new DALResult(DALError.ExcelWriteError, exp.Message);
            }
        }
        /// <summary>
        /// Builds the whole workbook in memory first, so the target file is created only after an
        /// export succeeds. The finally block closes the package on every path, including early
        /// failures.
        /// </summary>
        public DALResult Write(string path, TData data, IExportConf conf = null)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var result = Write(stream, data, conf);
                    if (result.IsError)
                        return result;
                    // FileName is set only after success; the extension rule is the same as in
                    // Open.
                    FileName = Path.HasExtension(path) ? path : $"{path}.{Type}";
                    // Passes the in-memory buffer to the SaveFile extension with FileMode.Create,
                    // which replaces an existing file.
                    stream.SaveFile(FileName, FileMode.Create);

                    return result;
                }

            }
            catch (Exception exp)
            {
                return new DALResult(DALError.ExcelWriteError, exp.Message);
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// Any earlier package is closed before a new one is created on the stream, and Export then
        /// closes this one, so the stream holds the finished workbook by the time Flush runs. The
        /// result is stream.Position, which is the byte count when the stream started at position
        /// 0.
        /// </summary>
        public DALResult Write(Stream stream, TData data, IExportConf conf = null)
        {
            try
            {
                testDataTime = DateTime.Now;
                // Export measures the file named FileName, so a default name is set when none was
                // given.
                if (string.IsNullOrEmpty(FileName))
                    FileName = $"data.{Type}";

                Close();
                doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook);
                OpenFileDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                var result = Export(data, conf);
                if (result.IsError)
                    return result;

                stream.Flush();
                return new DALResult((int) stream.Position);
            }
            catch (Exception exp)
            {
                return new DALResult(DALError.ExcelWriteError, exp.Message);
            }
        }

        /// <summary>
        /// Typed wrapper that only narrows conf to IExcelExportConf and forwards to Write.
        /// </summary>
        public DALResult WriteEx(string path, TData data, IExcelExportConf conf)
        {
            return Write(path, data, conf);
        }

        public DALResult WriteEx(Stream stream,TData data, IExcelExportConf conf)
        {
            return Write(stream, data, conf);
        }

        /// <summary>
        /// Precision and IsHeader are copied from any conf before CreateStyle runs, because the
        /// number format and the header rows depend on them. The order matters: the workbook part
        /// must exist before the styles, and the info sheet is inserted before Convert so that it
        /// stays first.
        /// </summary>
        DALResult InnerExport(TData data, IExportConf conf)
        {
            try
            {
                if (conf != null)
                {
                    Precision = conf.Precision;
                    IsHeader = conf.IsHeader;
                }
                var workbookPart = doc.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                var sheets = workbookPart.Workbook.AppendChild(new Sheets());

                // When Password is null a built-in default is hashed instead, so protection always
                // receives a hash.
                var hexConvertedPassword = HexPasswordConversion(Password ?? "bq123ty");

                var stylesPart = CreateStyle(workbookPart);

                FillFirstPage(workbookPart, sheets, hexConvertedPassword, stylesPart);
                return Convert(workbookPart, sheets, hexConvertedPassword, stylesPart, data);
            }
            catch (Exception exp)
            {
                return new DALResult(DALError.ExcelWriteError, exp.Message);
            }
        }

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Returns null when IsStyle is false, and callers then fall back to unstyled cells. It
        /// uses doc.WorkbookPart, so InnerExport must already have added the workbook part.
        /// Resulting CellFormats indexes are 0 date, 1 number, 2 header and 3 text, and the row
        /// builders reach 2 and 3 as Count-2 and Count-1.
        /// </summary>
        protected internal WorkbookStylesPart CreateStyle(WorkbookPart workbookPart)
        {
            if (!IsStyle) return null;
            WorkbookStylesPart workbookStylesPart = doc.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            workbookStylesPart.Stylesheet = new Stylesheet();
            workbookStylesPart.Stylesheet.NumberingFormats = new NumberingFormats();
            // Custom number format ids start at 164, since lower ids are reserved for the built-in
            // formats.
            NumberingFormat dateTimeFormat = new NumberingFormat()
            {
                NumberFormatId = 164,
                FormatCode = "hh:mm:ss"
            };
            workbookStylesPart.Stylesheet.NumberingFormats.Append(dateTimeFormat);
            var numberFormat = new NumberingFormat()
            {
                NumberFormatId = 165, 
                FormatCode = "#,##0"
            };
            // Adds one zero per decimal place: Precision 3 gives "#,##0.000", while 0 or a
            // negative value leaves "#,##0".
            if (Precision > 0)
            {
                numberFormat.FormatCode += ".";
                numberFormat.FormatCode += new string('0', Precision);
            }
            workbookStylesPart.Stylesheet.NumberingFormats.Append(numberFormat);
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.Fonts = new Fonts();
            Font font = new Font(
                new Bold(), 
                new FontSize()
                {
                    Val = 11
                }, 
                new Color()
                {
                    Rgb = new HexBinaryValue()
                    {
                        Value = "000000"
                    }
                }, 
                new FontName()
                {
                    Val = "Calibri"
                });
            Font font1 = new Font(
                new FontSize()
                {
                    Val = 11
                }, 
                new Color()
                {
                    Rgb = new HexBinaryValue()
                    {
                        Value = "000000"
                    }
                }, 
                new FontName()
                {
                    Val = "Calibri"
                });
            workbookStylesPart.Stylesheet.Fonts.Append(font);
            workbookStylesPart.Stylesheet.Fonts.Append(font1);
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.Fills = new Fills();
            Fill fill = new Fill
            {
                PatternFill = new PatternFill()
            };
            workbookStylesPart.Stylesheet.Fills.Append(fill);
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.Borders = new Borders();
            Border border = new Border();
            workbookStylesPart.Stylesheet.Borders.Append(border);
            workbookStylesPart.Stylesheet.CellStyleFormats = new CellStyleFormats();
            // With two fonts appended, this gives 1, which is the non-bold font.
            UInt32Value fontPoint = (UInt32Value) System.Convert.ToUInt32(workbookStylesPart.Stylesheet.Fonts.ChildElements.Count - 1);
            // With two fonts, this gives 0, which is the bold font, so the header format gets bold
            // text.
            UInt32Value normalFontPoint = (UInt32Value) System.Convert.ToUInt32(workbookStylesPart.Stylesheet.Fonts.ChildElements.Count - 2);
            CellFormat dateCellFormat = new CellFormat
            {
                NumberFormatId = 164,
                FontId = fontPoint,
                FillId = 0,
                BorderId = 0,
                ApplyFont = true,
                ApplyNumberFormat = true,
            };
            CellFormat realCellFormat = new CellFormat
            {
                NumberFormatId = 165,
                FontId = fontPoint,
                FillId = 0,
                BorderId = 0,
                ApplyFont = true,
                ApplyNumberFormat = true,
            };
            CellFormat headerCell = new CellFormat()
            {
                NumberFormatId = 0,
                FontId = normalFontPoint,
                FillId = 0,
                BorderId = 0,
                ApplyFont = true,
            };
            CellFormat textCellFormat = new CellFormat
            {
                FontId = fontPoint,
                FillId = 0,
                BorderId = 0,
                ApplyFont = true,
            };
            workbookStylesPart.Stylesheet.CellStyleFormats.Append(dateCellFormat);
            workbookStylesPart.Stylesheet.CellStyleFormats.Append(realCellFormat);
            workbookStylesPart.Stylesheet.CellStyleFormats.Append(headerCell);
            workbookStylesPart.Stylesheet.CellStyleFormats.Append(textCellFormat);
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.CellFormats = new CellFormats();
            // Clones are needed because an element can only have one parent, and the originals
            // already sit in CellStyleFormats.
            workbookStylesPart.Stylesheet.CellFormats.Append(dateCellFormat.CloneNode(true));
            workbookStylesPart.Stylesheet.CellFormats.Append(realCellFormat.CloneNode(true));
            workbookStylesPart.Stylesheet.CellFormats.Append(headerCell.CloneNode(true));
            workbookStylesPart.Stylesheet.CellFormats.Append(textCellFormat.CloneNode(true));
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.CellStyles = new CellStyles();
            CellStyle cellStyle = new CellStyle()
            {
                Name = "Normal",
                BuiltinId = 0,
                FormatId = 0
            };
            workbookStylesPart.Stylesheet.CellStyles.Append(cellStyle);
            workbookStylesPart.Stylesheet.Save();
            workbookStylesPart.Stylesheet.DifferentialFormats = new DifferentialFormats();
            workbookStylesPart.Stylesheet.TableStyles = new TableStyles();
            workbookStylesPart.Stylesheet.Save();
            workbookPart.Workbook.Save();

            return workbookStylesPart;
        }

        /// <summary>
        /// Returns the zero-based position among Sheet elements of the first sheet with no State or
        /// State Visible, and throws when every sheet is hidden.
        /// </summary>
        protected internal uint GetIndexOfFirstVisibleSheet(Sheets sheets)
        {
            uint i = 0;
            foreach (var sheet in sheets.Descendants<Sheet>())
            {
                if (sheet.State == null || sheet.State.Value == SheetStateValues.Visible)
                    return i;
                i++;
            }
            throw new Exception("No visible sheet found.");
        }
        /// <summary>
        /// Creates a worksheet part, gives it column widths and an empty SheetData, and registers
        /// it in the workbook's sheet list. Columns is appended before SheetData because the
        /// worksheet schema requires that order.
        /// </summary>
        protected internal WorksheetPart InsertWorksheet(WorkbookPart workbookPart, Sheets sheets, string name = null, bool isNoRelay = true, bool isFirst = false)
        {
            var newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            newWorksheetPart.Worksheet = new  Worksheet();

            Columns columns = new Columns();
            // Fixed widths for the info sheet: column 1 is 16, columns 2–3 are 32 and column 4 is
            // 16.
            if (isFirst)
            {
                columns.Append(
                    new DocumentFormat.OpenXml.Spreadsheet.Column()
                    {
                    Min = 1,
                    Max = 1,
                    Width = 16,
                    CustomWidth = true
                });
                columns.Append(
                    new DocumentFormat.OpenXml.Spreadsheet.Column()
                    {
                        Min = 2,
                        Max = 3,
                        Width = 32,
                        CustomWidth = true
                    });
                columns.Append(
                    new DocumentFormat.OpenXml.Spreadsheet.Column()
                    {
                        Min = 4,
                        Max = 4,
                        Width = 16,
                        CustomWidth = true
                    });
            }
            else
            {
                // Hook for subclasses to set their own widths; the default adds no column
                // definitions.
                columns = GetColumns();
            }
            newWorksheetPart.Worksheet.Append(columns);
            newWorksheetPart.Worksheet.Append(new SheetData());
            newWorksheetPart.Worksheet.Save();

            string relationshipId = workbookPart.GetIdOfPart(newWorksheetPart);

            // Get a unique ID for the new sheet.
            uint sheetId = 1;
            // The new id is one more than the largest existing id, not the count: sheets with ids
            // 1 and 3 give 4, and a default name of "Sheet4".
            if (sheets.Elements<Sheet>().Count() > 0)
            {
                sheetId =
                    sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }
                

            // Give the new sheet a name.
            string sheetName = string.IsNullOrEmpty(name)?  $"Sheet{sheetId}": name;

            // Append the new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet()
            {
                Id = relationshipId,
                SheetId = sheetId,
                Name = sheetName
            };
            sheets.Append(sheet);
            workbookPart.Workbook.Save();
            return newWorksheetPart;
        }

        protected virtual Columns GetColumns()
        {
            return new Columns();
        }

        /// <summary>
        /// Builds the first sheet, named "Инфо", with up to four rows: an optional settings header,
        /// the settings values, an optional device header and the device values. It relies on being
        /// the first sheet inserted, because sheets.First() is taken to be this sheet.
        /// </summary>
        protected internal void FillFirstPage(WorkbookPart workbookPart,  Sheets sheets, string hexConvertedPassword, WorkbookStylesPart stylesPart)
        {
            var worksheetPart = InsertWorksheet(workbookPart, sheets, "Инфо", isFirst: true);
            if (!IsFirstInfoPageVisible)
            {
                var sheetElement = sheets.First() as Sheet;
                sheetElement.State = SheetStateValues.Hidden;
            }

            var worksheet = worksheetPart.Worksheet;
            var sheetData = worksheet.GetFirstChild<SheetData>();


            if (IsHeader)
                sheetData.Append(ConstructHiddenHeaderRow(stylesPart));
            sheetData.Append(ConstructHiddenRow(stylesPart));
            if (IsHeader)
                sheetData.Append(ConstructInfoHeaderRow(stylesPart));
            var row = ConstructRow(registratorInfo, stylesPart);

            sheetData.Append(row);
            worksheet.Save();
            // SheetProtection must come right after SheetData in the worksheet schema; inserting
            // it after sheetData works because SheetData is the last child at this point.
            if (IsProtect)
            {
                var sheetProtection = new SheetProtection
                {
                    Sheet = true,
                    Objects = true,
                    Scenarios = true,
                    Password = hexConvertedPassword,
                };
                worksheet.InsertAfter(sheetProtection, sheetData);
            }
            workbookPart.Workbook.Save();
        }

        /// <summary>
        /// When styled, it uses format index Count-2, which is the bold header format from
        /// CreateStyle.
        /// </summary>
        protected internal Row ConstructHiddenHeaderRow(WorkbookStylesPart stylesPart)
        {
            if (stylesPart == null)
                return new Row(
                    ConstructCell("Версия файла экспорта"),
                    ConstructCell("Точность"),
                    ConstructCell("Защита"),
                    ConstructCell("Использование кастомных стилей"),
                    ConstructCell("Первая страница видимая"),
                    ConstructCell("Использование заголовков"));
            uint point = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);
            return new Row(
                ConstructCell("Версия файла экспорта", point),
                ConstructCell("Точность", point),
                ConstructCell("Защита", point),
                ConstructCell("Использование кастомных стилей", point),
                ConstructCell("Первая страница видимая", point),
                ConstructCell("Использование заголовков", point));
        }
        /// <summary>
        /// Same header-format lookup as ConstructHiddenHeaderRow, with one column for each value
        /// written by ConstructRow.
        /// </summary>
        protected internal Row ConstructInfoHeaderRow(WorkbookStylesPart stylesPart)
        {
            if (stylesPart == null)

                return new Row(
                    ConstructHeaderCell("Дата"),
                    ConstructHeaderCell("Серийный номер"),
                    ConstructHeaderCell("МАС"),
                    ConstructHeaderCell("Имя прибора"),
                    ConstructHeaderCell("Версия ПО"));
            var point = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);
            return new Row(
                ConstructHeaderCell("Дата", CellValues.String, point),
                ConstructHeaderCell("Серийный номер", CellValues.String, point),
                ConstructHeaderCell("МАС", CellValues.String, point),
                ConstructHeaderCell("Имя прибора", CellValues.String, point),
                ConstructHeaderCell("Версия ПО", CellValues.String, point));
        }
        /// <summary>
        /// Writes the settings that were in effect for this export as text, with bools as "True" or
        /// "False", in the same column order as ConstructHiddenHeaderRow. When styled, it uses
        /// Count-1, the text format.
        /// </summary>
        protected internal Row ConstructHiddenRow(WorkbookStylesPart stylesPart)
        {
            if (stylesPart == null)
                return new Row(
                    ConstructCell($"{version}"),
                    ConstructCell($"{Precision}"),
                    ConstructCell($"{IsProtect}"),
                    ConstructCell($"{IsStyle}" ),
                    ConstructCell($"{IsFirstInfoPageVisible}"),
                    ConstructCell($"{IsHeader}"));
            uint point = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);
            return new Row(
                ConstructCell($"{version}", point),
                ConstructCell($"{Precision}", point),
                ConstructCell($"{IsProtect}", point),
                ConstructCell($"{IsStyle}", point),
                ConstructCell($"{IsFirstInfoPageVisible}", point),
                ConstructCell($"{IsHeader}", point));
        }

        protected internal Row ConstructRow(IRegistratorInfo data, WorkbookStylesPart stylesPart)
        {
            // The long value from the device info is used as a tick count for DateTime.
            DateTime dateTime = new DateTime(data.DateTime);
            if (stylesPart == null)
            {
                string date = dateTime.ToDateString(false);
                return
                    new Row(
                        ConstructCell(date),
                        ConstructCell(data.SerialNumber),
                        ConstructCell(data.Mac),
                        ConstructCell(data.DeviceName),
                        ConstructCell(data.Version));
            }
            // Count-1 is the text format, so every value, the date included, is stored as a string
            // cell.
            uint point = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            string dataStr = dateTime.ToDateString(false);
            return
                  new Row(
                      ConstructCell(dataStr, point),
                      ConstructCell(data.SerialNumber, point),
                      ConstructCell(data.Mac, point),
                      ConstructCell(data.DeviceName, point),
                      ConstructCell(data.Version, point));

        }

        /// <summary>
        /// Header cell with an explicit type and style index; the one-argument overload below
        /// leaves the default style and uses the String type.
        /// </summary>
        protected internal Cell ConstructHeaderCell(string value, CellValues dataType, uint styleIndex)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(dataType),
                StyleIndex = styleIndex
            };
        }

        protected internal Cell ConstructHeaderCell(string value)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(CellValues.String),
            };
        }

        /// <summary>
        /// Every ConstructCell overload builds an inline-typed cell, with no shared-string table,
        /// and omits StyleIndex unless one is passed.
        /// </summary>
        protected internal Cell ConstructCell(string value)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(CellValues.String)
            };
        }

        protected internal Cell ConstructCell(string value, CellValues dataType)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(dataType)
            };
        }

        protected internal Cell ConstructCell(string value, uint styleIndex)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(CellValues.String),
                StyleIndex = styleIndex
            };
        }

        protected internal Cell ConstructCell(string value, CellValues dataType, uint styleIndex)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(dataType),
                StyleIndex = styleIndex
            };
        }

        /// <summary>
        /// Typed as Date; CellFormats index 0 from CreateStyle is the hh:mm:ss format.
        /// </summary>
        protected internal Cell ConstructTimeCell(DateTime value, uint styleIndex)
        {
            return new Cell()
            {
                CellValue = new CellValue(value),
                DataType = new EnumValue<CellValues>(CellValues.Date),
                StyleIndex = styleIndex
            };
        }

        /// <summary>
        /// Computes the legacy 16-bit sheet-protection password hash as uppercase hex. Characters
        /// go through ASCII encoding, so non-ASCII characters become '?' before hashing. An empty
        /// password skips the loop and yields "0". Worked example for "A" (65): the loop gives 65,
        /// the rotate gives 130, XOR with the length 1 gives 131 (0x83), and the final constant XOR
        /// gives "CEC8".
        /// </summary>
        protected internal  string HexPasswordConversion(string password)
        {
            //Convert the password string to a character array
            var passwordCharacters = System.Text.Encoding.ASCII.GetBytes(password);

            int passwordHash = 0;
            if (passwordCharacters.Length != 0)
            {
                int charByteCount = passwordCharacters.Length;
                // Walks the bytes from last to first, rotating the hash left within 15 bits before
                // XOR-ing in each byte.
                for (; charByteCount-- > 0;)
                {
                    passwordHash = ((passwordHash >> 14) & 0x00001) | ((passwordHash << 1) & 0x7fff);
                    passwordHash ^= passwordCharacters[charByteCount];
                }
                // One more 15-bit rotate, then XOR with the password length and the fixed
                // constant, which sets bit 15.
                passwordHash = ((passwordHash >> 14) & 0x00001) | ((passwordHash << 1) & 0x7fff);
                passwordHash ^= passwordCharacters.Length;
                passwordHash ^= (0x8000 | ('N' << 8) | 'K');
            }
            return System.Convert.ToString(passwordHash, 16).ToUpperInvariant();
        }
    }
}
