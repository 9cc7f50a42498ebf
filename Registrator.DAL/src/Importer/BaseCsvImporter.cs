/*
 * Reads UTF-8 CSV data from a file path, a stream or a StreamReader and hands the reader to a
 * subclass's Parse, turning any exception into a CsvReadError result. Read(path) and Read(stream)
 * both funnel into Read(StreamReader). That method resets the byte counters before Parse runs, so
 * Parse can call Report as it consumes bytes. Report turns those byte counts into rising
 * percentages for the optional progress sink. The cancellation token and header flag are fixed at
 * construction. The date comes from the constructor, the base default or a yyyy-MM-dd file name.
 */
using Jalmenex.Base;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Registrator.DAL.Importer
{
	public abstract class BaseCsvImporter<TData> : BaseImporter, ITextImporter<TData> where TData: IBaseImportData
	{
		private IProgress<int> progress;
		/// <summary>
		/// Implemented by each CSV format; receives the token given at construction, which is
		/// default(CancellationToken) when no constructor supplied one.
		/// </summary>
		protected abstract Result<TData, DALError> Parse(StreamReader streamReader, CancellationToken token);
		private CancellationToken token;
		public bool IsHeader { get; }

		public BaseCsvImporter(bool isHeader = true)
		{
			IsHeader = isHeader;
		}

		public BaseCsvImporter(bool isHeader, CancellationToken token)
		{
			IsHeader = isHeader;
			this.token = token;
		}

		public BaseCsvImporter(DateTime date, bool isHeader = true) : base(date)
		{
			IsHeader = isHeader;
		}

		public BaseCsvImporter(DateTime date, bool isHeader, CancellationToken token) : base(date)
		{
			IsHeader = isHeader;
			this.token = token;
		}

		public BaseCsvImporter(IProgress<int> progress, bool isHeader = true)
		{
			SetProgress(progress);
			IsHeader = isHeader;
		}

		public BaseCsvImporter(IProgress<int> progress, bool isHeader, CancellationToken token)
		{
			SetProgress(progress);
			IsHeader = isHeader;
			this.token = token;
		}

		public BaseCsvImporter(IProgress<int> progress, DateTime date, bool isHeader = true) : base(date)
		{
			SetProgress(progress);
			IsHeader = isHeader;
		}

		public BaseCsvImporter(IProgress<int> progress, DateTime date, bool isHeader, CancellationToken token) : base(date)
		{
			SetProgress(progress);
			IsHeader = isHeader;
			this.token = token;
		}

		/// <summary>
		/// Rewraps the typed result as an IBaseImportData result, keeping error flag, code, message
		/// and data, so callers holding only the non-generic interface get the same outcome.
		/// </summary>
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
				// Runs before the file is opened, so a yyyy-MM-dd file name overrides the
				// constructor date even if reading then fails.
				DefineDate(path);
				// A path with no extension gets ".csv" appended, so "data" opens "data.csv"; a
				// path that already has any extension is used unchanged.
				using (var reader = new StreamReader(Path.HasExtension(path) ? path : $"{path}.csv", Encoding.UTF8))
					return Read(reader);
			}
			catch (Exception e)
			{
				return new Result<TData, DALError>(DALError.CsvReadError, e.Message);
			}
		}

		public Result<TData, DALError> Read(Stream stream)
		{
			try
			{
				// The reader is not disposed here, so the stream's lifetime stays with the caller.
				var reader = new StreamReader(stream, Encoding.UTF8);
				return Read(reader);
			}
			catch (Exception e)
			{
				return new Result<TData, DALError>(DALError.CsvReadError, e.Message);
			}
		}

		public void SetProgress(IProgress<int> progress)
		{
			this.progress = progress;
		}

		private long totalBytes;
		private long readBytes;
		private int progressIndex;

		public Result<TData, DALError> Read(StreamReader streamReader)
		{
			try
			{
				// Measures only the bytes left from the current position; a stream that cannot
				// report Length throws here and becomes a CsvReadError.
				totalBytes = streamReader.BaseStream.Length - streamReader.BaseStream.Position;
				readBytes = 0;
				progressIndex = 0;
				var res = Parse(streamReader, token);
				if (!res.IsError)
					progress?.Report(100);
				return res;
			}
			catch (Exception e)
			{
				return new Result<TData, DALError>(DALError.CsvReadError, e.Message);
			}
		}

		public void SetDate(DateTime dateTime)
		{
			date = dateTime;
		}

		protected void Report(int bytes)
		{
			readBytes += bytes;
			// Each call counts one byte beyond the value passed in.
			readBytes++;

			// Example: totalBytes 1000, Report(49) makes readBytes 50 and gives 5, which is
			// reported; a following Report(3) makes 54, still 5, so nothing is sent because only a
			// higher percentage is reported.
			int progressIndex = (int)(100 * readBytes / totalBytes);
			if (progressIndex > this.progressIndex)
			{
				progress?.Report(progressIndex);
				this.progressIndex = progressIndex;
			}
		}
	}
}
