using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.Core.Models;
using Registrator.Core.Models.RelayManagment;
using static System.ValueTuple;

namespace Registrator.Core
{
    /// <summary>
    /// Фасад управления релейными выходами
    /// </summary>
    public interface IRelayManagmentFacade:IRelayDataSaver
    {
        /// <summary>
        /// Список ошибок при выполнении запросов для реле
        /// </summary>
        List<(ActionType Type, int Number)> ActionLog { get; }

        /// <summary>
        /// Добавить реле
        /// </summary>
        Result<int, RelayManagmentError> AddRelay(AddRelayForm form);

        /// <summary>
        /// Изменить реле
        /// </summary>
        Result<int> EditRelay(EditRelayForm form);

        /// <summary>
        /// Удалить реле
        /// </summary>
        Result<int> DeleteRelay(int relay_id);

        /// <summary>
        /// Получить реле по id
        /// </summary>
        Result<Relay, int> GetRelayById(int relay_id);

        /// <summary>
        /// Получить реле, которые подключены к каналу с id = channel_id
        /// </summary>
        IEnumerable<Relay> GetRelaysByChannel(int channel_id);

        /// <summary>
        /// Получить все релейные выходы, кроме временных данных
        /// </summary>        
        IReadOnlyList<Relay> GetAllRelays();

        /// <summary>
        /// Получить номера устройств, которые использованы релейными выходами
        /// </summary>
        IEnumerable<int> GetAllDevicesUsedByRelays();
        #region Обновление данных

        /// <summary>
        /// Raised when the relay configuration changes, so listeners can reload it.
        /// </summary>
        event EventHandler ConfigUpdated;

        #endregion

        /// <summary>
        /// сервис отключается от полей, используется при поиске Usb
        /// </summary>
        void DropAll();

        /// <summary>
        /// Удаляет данные с пустым Relay, т.к. весь процесс триггерный, то старые данные не удаляются за один раз
        /// </summary>
        Result<bool, int> RemoveNotUsedRelayData(int maxCountsByRelay = 1);
    }
    /// <summary>
    /// These are the failure reasons returned by `AddRelay`. `None` is 0, which is the default
    /// value.
    /// </summary>
    public enum RelayManagmentError
    { 
        None,
        InternalError,
        /// <summary>
        /// Another relay already uses the requested number.
        /// </summary>
        ConflictNumber,
        /// <summary>
        /// The relay limit has been reached.
        /// </summary>
        MaxCount,
   }
}
