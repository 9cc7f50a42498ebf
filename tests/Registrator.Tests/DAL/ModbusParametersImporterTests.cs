/*
 * Tests the Modbus parameter importer on .xlsx files built on the fly with the Open XML SDK. Sheet
 * writes the fixed header row and then the given rows into a single sheet. Param fills a row with
 * fixed precision, multiplier, byte-order and mask columns, so tests vary only the name, function,
 * address and format. The tests cover a correct import in both parse modes, rejection of a
 * repeated address, a repeated name or an unknown format with the sheet row number as the message,
 * and a non-numeric cell reported by row and column.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Registrator.DAL;
using Registrator.DAL.Importer;
using Xunit;

namespace Registrator.Tests.DAL
{
    public class ModbusParametersImporterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, which Dispose deletes with every generated
        /// workbook.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("dal-modbus").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Always written as sheet row 1, so the first parameter row is sheet row 2.
        /// </summary>
        private static readonly string[] Header =
            { "Имя", "Функция", "Адрес", "Формат", "Точность", "Множитель", "Мл. байт", "Мл. регистр", "Маска", "Номер маски" };

        /// <summary>
        /// Writes the rows to the first sheet as a spreadsheet program does: text in the shared
        /// string table, numbers as numbers, TRUE/FALSE as booleans.
        /// </summary>
        private string Sheet(params string[][] rows)
        {
            // A new GUID name on every call, so several sheets made in one test never overwrite
            // each other.
            var path = Path.Combine(root, Guid.NewGuid() + ".xlsx");
            // Disposing the document saves and closes the package before the path is returned for
            // reading.
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var strings = workbook.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                var sheetData = new SheetData();
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                sheetPart.Worksheet = new Worksheet(sheetData);
                // The relationship id links the workbook to the worksheet part, and SheetId 1
                // makes it the only and first sheet.
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Параметры" }));

                // RowIndex is 1-based and counts the header: the header is row 1, the first Param
                // row is 2 and the third Param row is 4.
                uint rowIndex = 0;
                foreach (var values in new[] { Header }.Concat(rows))
                {
                    var row = new Row { RowIndex = ++rowIndex };
                    for (var i = 0; i < values.Length; i++)
                    {
                        // Column letters come from 'A' plus the index, so index 0 is A and index
                        // 9, the last header column, is J.
                        var cell = new Cell { CellReference = (char)('A' + i) + rowIndex.ToString() };
                        // Booleans are checked before numbers, so TRUE and FALSE are stored as
                        // boolean cells, not as text.
                        if (values[i] == "TRUE" || values[i] == "FALSE")
                        {
                            cell.DataType = CellValues.Boolean;
                            cell.CellValue = new CellValue(values[i] == "TRUE" ? "1" : "0");
                        }
                        else if (double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                            cell.CellValue = new CellValue(values[i]);
                        else
                        {
                            // Every text value gets a new shared string item, repeats included.
                            // The cell stores its zero-based index, which is the table count minus
                            // one after the append.
                            strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(values[i])));
                            cell.DataType = CellValues.SharedString;
                            cell.CellValue = new CellValue((strings.SharedStringTable.Count() - 1).ToString());
                        }
                        row.AppendChild(cell);
                    }
                    sheetData.AppendChild(row);
                }
            }
            return path;
        }

        /// <summary>
        /// The fixed columns give precision 2, multiplier 0.5, low byte first true, low register
        /// first false, mask enabled true and mask number 3. The import test expects these on every
        /// parameter.
        /// </summary>
        private static string[] Param(string name, string function, string address, string format = "uint16") =>
            new[] { name, function, address, format, "2", "0.5", "TRUE", "FALSE", "TRUE", "3" };

        [Theory]
        [InlineData(ParseType.Auto)]
        [InlineData(ParseType.SAX)]
        public void A_parameter_file_is_imported(ParseType parseType)
        {
            // Read functions 4 and 3 at addresses 16 and 40. The second row takes the default
            // uint16 format.
            var file = Sheet(Param("Температура", "4", "16", "float"), Param("Давление", "3", "40"));

            var result = new ModbusParametersImporter(parseType).Read(file);

            // The importer's message is shown if the import fails.
            Assert.False(result.IsError, result.Message);
            var p = result.Data.Parameters;
            Assert.Equal(new[] { "Температура", "Давление" }, p.Select(it => it.Name));
            Assert.Equal(new[] { 4, 3 }, p.Select(it => it.ReadFunction));
            Assert.Equal(new ushort[] { 16, 40 }, p.Select(it => it.RegisterAddress));
            Assert.Equal(new[] { "float", "uint16" }, p.Select(it => it.Format));
            // The six fixed columns are checked as one tuple per parameter, with the multiplier
            // read as a float and the mask number as a ushort.
            Assert.All(p, it => Assert.Equal((2, 0.5f, true, false, true, (ushort)3),
                (it.Precision, it.Multiplier, it.LowByteFirst, it.LowRegisterFirst, it.BitmaskEnable, it.BitmaskNumber)));
        }

        /// <summary>
        /// Sheet rows: 2 is a valid parameter, 3 is the varied one, 4 is another valid one. The
        /// cases repeat row 2's name or use the unknown format uint17; each expects row 3 as the
        /// message.
        /// </summary>
        [Theory]
        [InlineData("Давление", "16", "uint16", DALError.DuplicateId, "3")]   // the address of row 2 again
        [InlineData("Температура", "40", "uint16", DALError.DuplicateName, "3")]
        [InlineData("Давление", "40", "uint17", DALError.InvalidFormat, "3")]
        public void A_faulty_row_gives_the_error_and_the_row_number(string name, string address, string format, DALError error, string row)
        {
            // A valid row follows the varied one, so the reported row must be the faulty row, not
            // the last one.
            var file = Sheet(Param("Температура", "4", "16"), Param(name, "3", address, format), Param("Ток", "4", "50"));

            var result = new ModbusParametersImporter(ParseType.Auto).Read(file);

            Assert.True(result.IsError);
            // The error code and the row number, given as text in Message, are compared together.
            Assert.Equal((error, row), (result.ErrorCode, result.Message));
        }

        [Fact]
        public void An_unreadable_cell_gives_its_row_and_column()
        {
            // The second parameter's address cell holds text, which Sheet stores as a shared
            // string instead of a number.
            var file = Sheet(Param("Температура", "4", "16"), Param("Ток", "4", "адрес"));
            var reader = new ModbusParametersImporter(ParseType.Auto);

            var result = reader.Read(file);

            Assert.Equal(DALError.DataError, result.ErrorCode);
            // GetPos turns the error into a 1-based pair: sheet row 3, and column 3, which is C,
            // the address column.
            Assert.Equal(new[] { 3, 3 }, reader.GetPos(result.Error));
        }
    }
}
