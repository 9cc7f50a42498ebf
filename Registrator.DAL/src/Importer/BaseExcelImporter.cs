/*
 * Reads an .xlsx workbook from a path or stream and passes the stream to a subclass's Parse,
 * turning any exception into an ExcelReadError result. ParseFirstSheet is a shared helper for
 * subclasses. It pulls registrator identity and an optional block of hidden settings from the
 * first worksheet, and it sets the inherited date. The hidden settings are kept in a field, so
 * they outlive the call that read them. Type selects a ParseType for subclasses, SAX by default.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Importer
{
	public abstract class BaseExcelImporter<TData> : BaseImporter, IImporter<TData> where TData: IBaseImportData
	{
		public ParseType Type { get; set; }

		/// <summary>
		/// Stays null until ParseFirstSheet finds a sheet with more than three rows; it is not
		/// reset when a later call reads a shorter sheet.
		/// </summary>
		protected internal HiddenInfo hiddenInfo;
		protected internal class HiddenInfo
		{
			internal int version, precision;
			internal bool isProtect, isStyle, isFirstInfoPageVisible, isHeader;
		}

		public BaseExcelImporter(ParseType type = ParseType.SAX)
		{
			Type = type;
		}

		public BaseExcelImporter(DateTime date, ParseType type = ParseType.SAX) : base(date)
		{
			Type = type;
		}

		Result<IBaseImportData, DALError> IBaseImporter.Read(string path)
		{
			var result = Read(path);
			return new Result<IBaseImportData, DALError>(result.IsError, result.ErrorCode, result.Message, result.Data);
		}

		Result<IBaseImportData, DALError> IBaseImporter.Read(Stream stream)
		{
			var result = Read(stream);
			return new Result<IBaseImportData, DALError>(result.IsError, result.ErrorCode, result.Message, result.Data);
		}

		public Result<TData, DALError> Read(string path)
		{
			try
			{
				DefineDate(path);
				// A path with no extension gets ".xlsx" appended; FileMode.Open requires the file
				// to already exist, otherwise the exception becomes an ExcelReadError.
				using (FileStream fileStream = File.Open(Path.HasExtension(path) ? path : $"{path}.xlsx", FileMode.Open))
					return Read(fileStream);
			}
			catch (Exception e)
			{
				return new Result<TData, DALError>(DALError.ExcelReadError, e.Message);
			}
		}

		public Result<TData, DALError> Read(Stream stream)
		{
			try
			{
				return Parse(stream);
			}
			catch (Exception e)
			{
				return new Result<TData, DALError>(DALError.ExcelReadError, e.Message);
			}
		}

		public void SetProgress(System.IProgress<int> progress)
		{
			throw new NotImplementedException("SetProgress(IProgress<int> progress");
		}

		protected abstract Result<TData, DALError> Parse(Stream stream);

		protected internal IRegistratorInfo ParseFirstSheet(WorksheetPart worksheetPart)
		{
			var rows = worksheetPart.Worksheet.Elements<SheetData>().First().Elements<Row>();
			int rowCount = rows.Count();
			// With fewer than two rows there is no info row at row index 1, so null is returned.
			if (rowCount < 2)
				return null;

			var cells = rows.ElementAt(1).Elements<Cell>();
			// More than three rows means row index 1 holds the six settings cells (version,
			// precision and four booleans) and the identity moves to row index 3; otherwise row
			// index 1 is the identity row.
			if(rowCount > 3)
			{
				hiddenInfo = new HiddenInfo
				{
					version = int.Parse(cells.ElementAt(0).CellValue.Text),
					precision = int.Parse(cells.ElementAt(1).CellValue.Text),
					isProtect = bool.Parse(cells.ElementAt(2).CellValue.Text),
					isStyle = bool.Parse(cells.ElementAt(3).CellValue.Text),
					isFirstInfoPageVisible = bool.Parse(cells.ElementAt(4).CellValue.Text),
					isHeader = bool.Parse(cells.ElementAt(5).CellValue.Text),
				};

				cells = rows.ElementAt(3).Elements<Cell>();
			}

			var datesStr = cells.ElementAt(0).CellValue.Text;
			// An exact dd.MM.yyyy date in the first cell is required; any other text returns null
			// and leaves date unchanged.
			if (DateTime.TryParseExact(datesStr, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
			{
				date = dateTime;
				var protNum = cells.ElementAt(1).CellValue.Text;
				var regNum = cells.ElementAt(2).CellValue.Text;
				// The choice checks the field rather than this sheet's row count, so a value left
				// by an earlier call also selects the five-cell layout.
				if(hiddenInfo == null)
				{
					var id = cells.ElementAt(3).CellValue.Text;
					return new RegistratorInfo(dateTime.Ticks, protNum, regNum, id, "");
				}
				else
				{
					var id = cells.ElementAt(3).CellValue.Text;
					var regId = cells.ElementAt(4).CellValue.Text;
					// Cells 3 and 4 go to the constructor in swapped order compared with the
					// branch above: cell 4 takes the position that branch fills with cell 3.
					return new RegistratorInfo(dateTime.Ticks, protNum, regNum, regId, id);
				}
			}

			return null;
		}
	}
}
