using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД пользователей
    /// </summary>
    public interface IUserDbManager : Jalmenex.Base.Db.IDbManager<IUserData, int>
    {
    }
}
