/*
 * Holds the import date shared by importers: today by default, a constructor value, or one parsed
 * from a yyyy-MM-dd file name by DefineDate.
 */
using System;
using System.Globalization;
using System.IO;

namespace Registrator.DAL.Importer
{
	public abstract class BaseImporter
	{
		protected DateTime date;

		public BaseImporter()
		{
			date = DateTime.Today;
		}

		public BaseImporter(DateTime date)
		{
			this.date = date;
		}

		/// <summary>
		/// Only the name without extension is matched, so ".../2020-01-31.csv" sets date; any other
		/// name returns false and keeps the current date.
		/// </summary>
		protected bool DefineDate(string path)
		{
			var fileName = Path.GetFileNameWithoutExtension(path);
			if(DateTime.TryParseExact(fileName, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
			{
				date = result;
				return true;
			}

			return false;
		}
	}
}
