/*
 * Stores user records through SimpleDbManager, adding only the copy between IUserData and the
 * stored UserData row.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class UserDbManager : SimpleDbManager<UserData, IUserData>, IUserDbManager
    {
        public UserDbManager(string path, bool isCopyData = false, bool isOpened = false) 
            : base(path, isCopyData, isOpened)
        {
        }

        /// <summary>
        /// Used by the inherited Create when IsCopyData is set.
        /// </summary>
        protected override IBaseDbData CreateDbData(IUserData model)
        {
            return new UserData(model);
        }

        protected override IUserData CreateData(UserData data)
        {
            return new UserData(data);
        }
    }
}
