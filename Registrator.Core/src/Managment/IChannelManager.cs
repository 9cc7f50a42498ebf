using Jalmenex.Base;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Triggers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Registrator.Core.Managment
{
    /// <summary>
    /// This interface performs channel CRUD on behalf of the management facade, which forwards
    /// calls here.
    /// </summary>
    public interface IChannelManager
    {
        /// <summary>
        /// Инициализация добавления канала.
        /// </summary>
        ChannelInitModel InitAddChannel();      
               
        /// <summary>
        /// Uses the ids gathered in `InitChannelIds`.
        /// </summary>
        void InitNewChannels();

        /// <summary>
        /// Новые каналы
        /// </summary>
        List<int> InitChannelIds { get; }

        /// <summary>
        /// Добавить канал.
        /// </summary>
        Result<int, ChannelError> AddChannel(ChannelInitModel initModel, AddChannelForm form);

        /// <summary>
        /// Редактирование канала.
        /// </summary>
        Result<int, ChannelError> EditChannel(EditChannelForm form);

        /// <summary>
        /// Удалить канал.
        /// </summary>
        Result<int, ChannelError> DeleteChannel(int id);

        /// <summary>
        /// Получить всё каналы.
        /// </summary>
        Result<IEnumerable<Channel>, ChannelError> GetChannels();

        /// <summary>
        /// Получить всё каналы асинхронно.
        /// </summary>
        Task<Result<IEnumerable<Channel>, ChannelError>> GetChannelsAsync();

        /// <summary>
        /// Функция для получения количества каналов.
        /// </summary>
        Result<int> GetChannelsCount();

        /// <summary>
        /// Получить канал.
        /// </summary>
        Result<Channel, ChannelError> GetChannel(int id);

        /// <summary>
        /// Номера каналов.
        /// </summary>
        IReadOnlyList<byte> GetChannelNumbers();

        /// <summary>
        /// Получить пустые номера каналов.
        /// </summary>
        Result<IEnumerable<int>> GetEmptyNumbers();

        /// <summary>
        /// Получить свободные цвета для каналов.
        /// </summary>
        IDictionary<string, bool> GetEmptyColorsForChannels();

        /// <summary>
        /// Raised when the channel configuration changes.
        /// </summary>
        event EventHandler ConfigUpdated;
    }

}
