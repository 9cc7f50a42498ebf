using Jalmenex.Base.Db;
using System;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных пользователя устройства
    /// </summary>
    public interface IUserData : IBaseData<int>, IEquatable<IUserData>, IBaseDbData<IUserData, int>
    {
        /// <summary>
        /// Логин пользователя
        /// </summary>
        string Login { get; }
        /// <summary>
        /// Имя пользователя
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Фамилия пользователя
        /// </summary>
        string Surname { get; }
        /// <summary>
        /// Пароль пользователя
        /// </summary>        
        string Password { get; }
        /// <summary>
        /// Уровень прав доступа
        /// </summary>
        int Access { get; }
    }    
}
