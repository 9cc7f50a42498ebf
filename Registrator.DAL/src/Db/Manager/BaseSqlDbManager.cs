/*
 * Owns a single SQLite connection to the file at Path. Open creates it and then runs the
 * subclass's CreateTables, closing again if that reports an error. Db stays null while closed, and
 * IsClosed tests exactly that.
 */
using Jalmenex.Base;
using Jalmenex.Base.Db;
using SQLite;
using System;
using System.IO;

namespace Registrator.DAL.Db.Manager
{
    public abstract class BaseSqlDbManager: IDbManager
    {
        protected SQLiteConnection Db { get; private set; }

        public bool IsCopyData { get; set; }

        public BaseSqlDbManager(string path, bool isCopyData = false, bool isOpened = false)
        {
            Path = path;
            IsCopyData = isCopyData;
            if (isOpened)
            {
                Open();
            }
        }

        public string Path { get; }

        public bool IsClosed()
        {
            return Db == null;
        }

        public Result<bool> Open()
        {
            try
            {
                // The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime
                // values are stored as ticks.
                Db = new SQLiteConnection(Path, true);
                var resultTable = CreateTables();
                if (resultTable.IsError)
                {
                    Close();
                    return resultTable;
                }
                return new Result<bool>(Db != null);
            }
            catch (Exception ex)
            {
                return new Result<bool>((int)DALError.DbOpenError, ex.Message);
            }
        }

        public void Close()
        {
            if (Db != null)
            {
                Db.Close();
                Db = null;
            }
        }

        protected abstract Result<bool> CreateTables();

        /// <summary>
        /// Names the database file without its extension. When Path is blank, a generic message is
        /// used instead.
        /// </summary>
        protected string GetDbClosedError()
        {
            if (String.IsNullOrWhiteSpace(Path))
            {
                return "База данных закрыта.";
            }
            return String.Format("База данных {0} закрыта.", System.IO.Path.GetFileNameWithoutExtension(Path));
        }
    }
}
