using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД записи и чтения данных канала
    /// </summary>
    public interface IDataDbManager : IBaseDataDbManager<ChannelData, IChannelData>
    {
        /// <summary>
        /// Удалить все данные канала
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <returns></returns>
        Result<int> RemoveAllByChannel(long number);
    }
    
}
