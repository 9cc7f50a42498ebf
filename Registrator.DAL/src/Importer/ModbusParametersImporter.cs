/*
 * Reads the first sheet of an .xlsx stream into Modbus parameters and stops at the first bad row.
 * Parse takes rows from GetRows, which loads the whole sheet or streams it depending on Type. It
 * skips header row 1 and blank rows, and fills a ten-slot array per row by the column letter of
 * each cell, using GetColumn and GetText. ParseRow then checks each cell, and the new parameter's
 * address and name are compared with earlier rows. The first failure ends the read with its
 * DALError, so a ModbusParametersData comes back only when every row passed.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Reads a module's Modbus parameters from the first sheet of an .xlsx file. Row 1 is a header;
    /// every other non-empty row is one parameter, in the order of ModbusParameterData:
    /// A name, B read function (3 or 4), C register address (decimal), D format (uint8, uint16,
    /// uint32, int8, int16, int32, float, double), E precision, F multiplier, G low byte first,
    /// H low register first, I bitmask enabled (booleans as 1/0 or TRUE/FALSE), J bitmask number.
    /// Errors give the sheet row in Message: DuplicateId (address used twice), DuplicateName,
    /// InvalidFunction, InvalidFormat; DataError (an empty or unreadable cell) gives "row;column",
    /// which GetPos turns into {row, column}.
    /// </summary>
    public sealed class ModbusParametersImporter : BaseExcelImporter<IModbusParametersData>, IModbusParametersImporter
    {
        /// <summary>
        /// Columns A to J; cells beyond J are ignored.
        /// </summary>
        private const int ColumnCount = 10;

        public ModbusParametersImporter(ParseType type = ParseType.Auto) : base(type) { }

        /// <summary>
        /// For DataError results the Message is "row;column", so "7;3" gives {7, 3}. The other
        /// errors carry only the row, which gives a one-element array.
        /// </summary>
        public int[] GetPos<ErrorEnum>(Error<ErrorEnum> error)
        {
            return error.Message.Split(';').Select(int.Parse).ToArray();
        }

        protected override Result<IModbusParametersData, DALError> Parse(Stream stream)
        {
            // Opened read-only; the document is disposed when parsing ends, also on an early error
            // return.
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                // Only the first sheet in workbook order is read; First throws if the workbook has
                // none.
                var sheet = workbookPart.Workbook.Descendants<Sheet>().First();
                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                // Loaded once for all cells. It is null when the workbook has no shared string
                // part, and shared-string cells then yield their raw index text.
                var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().ToArray();

                var parameters = new List<ModbusParameterData>();
                var rowNumber = 0;
                foreach (var row in GetRows(worksheetPart))
                {
                    // Uses the row's own 1-based index when present, since blank rows can be left
                    // out of the XML; otherwise counts on from the previous row.
                    rowNumber = row.RowIndex != null ? (int)row.RowIndex.Value : rowNumber + 1;
                    // Row 1 is skipped as the header, whatever it contains.
                    if (rowNumber == 1)
                        continue;

                    // A fresh array per row, so a missing cell stays null and fails in ParseRow
                    // like an empty one.
                    var cells = new string[ColumnCount];
                    var position = 0;
                    foreach (var cell in row.Elements<Cell>())
                    {
                        // Cells may skip empty columns, so the slot comes from the reference
                        // letters ("D5" gives 4); without a reference it follows the previous
                        // cell.
                        position = cell.CellReference != null ? GetColumn(cell.CellReference.Value) : position + 1;
                        if (position <= ColumnCount)
                            cells[position - 1] = GetText(cell, sharedStrings)?.Trim();
                    }

                    // A row with no text in columns A to J is skipped, not reported.
                    if (cells.All(string.IsNullOrEmpty))
                        continue;

                    var result = ParseRow(cells, rowNumber);
                    if (result.IsError)
                        return new Result<IModbusParametersData, DALError>(result.ErrorCode, result.Message);

                    var parameter = result.Data;
                    // Checked only against earlier rows, so the error names the later of two
                    // clashing rows.
                    if (parameters.Any(it => it.RegisterAddress == parameter.RegisterAddress))
                        return new Result<IModbusParametersData, DALError>(DALError.DuplicateId, rowNumber.ToString());
                    if (parameters.Any(it => it.Name == parameter.Name))
                        return new Result<IModbusParametersData, DALError>(DALError.DuplicateName, rowNumber.ToString());

                    parameters.Add(parameter);
                }

                // An empty sheet or one with only the header gives an empty parameter array.
                return new Result<IModbusParametersData, DALError>(new ModbusParametersData(parameters.ToArray()));
            }
        }

        private static Result<ModbusParameterData, DALError> ParseRow(string[] cells, int row)
        {
            var invariant = CultureInfo.InvariantCulture;
            // Builds the DataError message as "row;column", with columns counted from A = 1.
            Result<ModbusParameterData, DALError> Invalid(int column) =>
                new Result<ModbusParameterData, DALError>(DALError.DataError, $"{row};{column}");

            if (string.IsNullOrEmpty(cells[0]))
                return Invalid(1);
            if (!int.TryParse(cells[1], NumberStyles.Integer, invariant, out var readFunction))
                return Invalid(2);
            // Function and format have their own error codes that carry only the row.
            if (readFunction != 3 && readFunction != 4)
                return new Result<ModbusParameterData, DALError>(DALError.InvalidFunction, row.ToString());
            // ushort limits the address to 0 to 65535; negative, fractional or hex text fails in
            // column 3.
            if (!ushort.TryParse(cells[2], NumberStyles.Integer, invariant, out var address))
                return Invalid(3);
            if (string.IsNullOrEmpty(cells[3]))
                return Invalid(4);
            // Lowered before the lookup among the DataType.types values, so "FLOAT" matches, and
            // the lowered form is what gets stored.
            var format = cells[3].ToLowerInvariant();
            if (!DataType.types.ContainsValue(format))
                return new Result<ModbusParameterData, DALError>(DALError.InvalidFormat, row.ToString());
            if (!int.TryParse(cells[4], NumberStyles.Integer, invariant, out var precision))
                return Invalid(5);
            // A comma is read as the decimal point, so "1,5" and "1.5" both give 1.5.
            if (!float.TryParse(cells[5]?.Replace(",", "."), NumberStyles.Float, invariant, out var multiplier))
                return Invalid(6);
            if (!TryParseBool(cells[6], out var lowByteFirst))
                return Invalid(7);
            if (!TryParseBool(cells[7], out var lowRegisterFirst))
                return Invalid(8);
            if (!TryParseBool(cells[8], out var bitmaskEnable))
                return Invalid(9);
            // Required even when the bitmask is disabled.
            if (!ushort.TryParse(cells[9], NumberStyles.Integer, invariant, out var bitmaskNumber))
                return Invalid(10);

            return new Result<ModbusParameterData, DALError>(new ModbusParameterData(cells[0], readFunction, address, format,
                precision, multiplier, lowByteFirst, lowRegisterFirst, bitmaskEnable, bitmaskNumber));
        }

        /// <summary>
        /// "1" and "0" are accepted first, then any text bool.TryParse takes, such as "TRUE" or
        /// "false". Null or other text fails. The preset value is what the 1/0 path returns.
        /// </summary>
        private static bool TryParseBool(string text, out bool value)
        {
            value = text == "1";
            return text == "1" || text == "0" || bool.TryParse(text, out value);
        }

        /// <summary>
        /// DOM (and Auto) loads the whole sheet; SAX loads one row at a time.
        /// </summary>
        private IEnumerable<Row> GetRows(WorksheetPart worksheetPart)
        {
            // Any type but SAX, Auto included, reads the loaded worksheet tree.
            if (Type != ParseType.SAX)
            {
                foreach (var row in worksheetPart.Worksheet.Elements<SheetData>().First().Elements<Row>())
                    yield return row;
                yield break;
            }

            // The reader is disposed when enumeration ends or the caller stops early, as Parse
            // does on an error.
            using (var reader = OpenXmlReader.Create(worksheetPart))
            {
                reader.Read();
                while (!reader.EOF)
                {
                    // LoadCurrentElement already moves the reader past the row.
                    if (reader.ElementType == typeof(Row) && reader.IsStartElement)
                        yield return (Row)reader.LoadCurrentElement();
                    else
                        reader.Read();
                }
            }
        }

        private static string GetText(Cell cell, SharedStringItem[] sharedStrings)
        {
            // Inline strings keep their text in child elements, not in CellValue.
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InnerText;
            var text = cell.CellValue?.Text;
            // For shared strings, CellValue holds an index into the table loaded in Parse.
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && sharedStrings != null)
                return sharedStrings[int.Parse(text, CultureInfo.InvariantCulture)].InnerText;
            return text;
        }

        /// <summary>
        /// "C7" gives 3.
        /// </summary>
        private static int GetColumn(string cellReference)
        {
            var column = 0;
            // Reads the leading letters as base 26 with A = 1: "AB3" gives 1*26+2 = 28; the first
            // digit ends the loop.
            foreach (var c in cellReference.TakeWhile(char.IsLetter))
                column = column * 26 + char.ToUpperInvariant(c) - 'A' + 1;
            return column;
        }
    }
}
