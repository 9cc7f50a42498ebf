using Registrator.DAL.Db.Models;
using System;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Import result that is tied to a logger's description. ICloneable lets callers take a copy
    /// before changing it.
    /// </summary>
    public interface IBaseRegistratorImportData : IBaseImportData, ICloneable
    {
        /// <summary>
        /// Информация о регистраторе
        /// </summary>
        IRegistratorInfo RegistratorInfo { get; }
        /// <summary>
        /// Возвращает копию данных с заменённой информацией о регистраторе.
        /// </summary>
        IBaseImportData CopyWithReplace(IRegistratorInfo registratorInfo);
    }
}
