using Jalmenex.Base;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Manager;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using static Registrator.Core.Communication.IModbusProvider;
using System;
using System.Threading.Tasks;
using Registrator.DAL;

namespace Registrator.Core {
    /// <summary>
    /// Фасад управления регистратором. Создваёт, удаляет устройства, каналы, выполняет запросы к устройствам.
    /// </summary>
    public interface IManagmentFacade {
        #region Устройства

        /// <summary>
        /// Получает свободные номера устройств
        /// </summary>       
        Result<System.Collections.Generic.IEnumerable<int>> GetEmptyNumbers();

        /// <summary>
        /// добавить устройство
        /// </summary>
        Result<int, DeviceError> AddDevice(AddDeviceForm form, DeviceFilter deviceType);

        /// <summary>
        /// удалить устройство
        /// </summary>
        Result<int, DeviceError> DeleteDevice(int id);

        /// <summary>
        /// изменить устройство
        /// </summary>
        Result<int, DeviceError> EditDevice(EditDeviceForm form, DeviceFilter deviceType);

        /// <summary>
        /// получить устройство
        /// </summary>
        Result<DeviceConfig, DeviceError> GetDevice(int id);

        /// <summary>
        /// получить устройства
        /// </summary>
        Result<System.Collections.Generic.IEnumerable<DeviceConfig>, DeviceError> GetDevices(DeviceFilter deviceFilter);
      
         /// <summary>
         /// получить номера каналов, которые ссылаются на устройтсво
         /// </summary>
        Result<System.Collections.Generic.IReadOnlyList<int>> CheckDeviceIsUsed(int deviceId);

        #endregion        

        #region Каналы

        /// <summary>
        /// Инициализировать создание нового канала: делаем пачку запросов к устройству, чтобы узнать что шляется
        /// </summary>
        ChannelInitModel InitAddChannel();

        /// <summary>
        /// деинициализировать создание нового канала: отправляем запросы на устройство, вычркиваем их из расписания. 
        /// </summary>
        void DeInitAddChannel(ChannelInitModel initModel);

        /// <summary>
        /// создать канал
        /// </summary>
        Result<int, ChannelError> AddChannel(ChannelInitModel initModel, AddChannelForm form);

        /// <summary>
        /// изменить канал
        /// </summary>
        Result<int, ChannelError> EditChannel(EditChannelForm form);

        /// <summary>
        /// удалить канал
        /// </summary>
        Result<int, ChannelError> DeleteChannel(int id);
             
        /// <summary>
        /// Получить все каналы
        /// </summary>
        Result<System.Collections.Generic.IEnumerable<Channel>, Models.Managment.ChannelError> GetChannels();

        /// <summary>
        /// Получить все каналы асинхронно
        /// </summary>
        Task<Result<System.Collections.Generic.IEnumerable<Channel>, ChannelError>> GetChannelsAsync();

        /// <summary>
        /// Функция для получения количества каналов
        /// </summary>
        Result<int> GetChannelsCount();

        /// <summary>
        /// Получить канал
        /// </summary>
        Result<Channel, Models.Managment.ChannelError> GetChannel(int id);

        /// <summary>
        /// Обновление данных в канале, вызывается из Updater
        /// </summary>
        event System.EventHandler<System.Collections.Generic.IEnumerable<Channel>> OnChannelsUpdated;

        /// <summary>
        /// Получить пустые параметры устройства
        /// </summary>
        System.Collections.Generic.IEnumerable<ModbusParameter> GetEmptyParametersByDevice(int device_id);

        /// <summary>
        /// Получить свободные цвета и соответствия ID из файла
        /// </summary>        
        System.Collections.Generic.IDictionary<string, bool> GetEmptyColorsForChannels();

        #endregion

        #region Сервис обновления

        /// <summary>
        /// Запуск сервиса
        /// </summary>
        /// <returns>
        /// true - успешно
        /// false - не успешно
        /// null - есть настройки, которые нужно сохранить, операция была отменена
        /// </returns>
        Result<bool> StartUpdate(ISettingsFacade settings);

        /// <summary>
        /// Остановка сервиса
        /// </summary>
        Task StopUpdate();

        /// <summary>
        /// Проверка, не зависла ли задача
        /// </summary>
        bool IsUpdaterFreeze();

        /// <summary>
        /// Перезапуск сервиса
        /// </summary>
        void RestartUpdate();

        /// <summary>
        /// сервис отключается от полей, используется при поиске Usb
        /// </summary>
        void DropAll();

        #endregion

        #region Архив

        /// <summary>
        /// Получить данные по каналу
        /// </summary>
        /// <param name="channelNumber">Номер канала</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="endTime">Конечное время</param>
        Task<ArchiveDataResult<HistoryData>> GetData(IProgress<int> progress, byte channelNumber, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// Получить данные по всем каналам
        /// </summary>
        /// <param name="startTime">Начальное время</param>
        /// <param name="endTime">Конечное время</param>
        Task<ArchiveDataResult<System.Collections.Generic.Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress, System.Collections.Generic.IReadOnlyList<byte> channelNumbers, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// Получить данные за отрезок времени
        /// </summary>
        Task<ArchiveDataResult<System.Collections.Generic.Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// Рссчитывает минимальное и максимальносе значение данных
        /// </summary>
        /// <param name="data">Данные для расчёта</param>
        /// <param name="precision">точность округления</param>
        Task<(Result<double> MinP, Result<double> MaxP, Result<double> MinV, Result<double> MaxV)> CalculateMinMax(System.Collections.Generic.IReadOnlyList<ChannelData> data, int precision);

        #endregion Архив

        #region Триггеры

        /// <summary>
        /// Очистить все триггеры (точки входа в модель данных) и снять верхний и нижний уровень с графика
        /// </summary>
        DALResult ClearTriggers();

        #endregion Триггеры

        /// <summary>
        /// Принудительное обновление канала
        /// </summary>
        void InvokeUpdate();

        /// <summary>
        /// Creates the channels recorded during add-channel initialisation. `IChannelManager`
        /// exposes their ids as `InitChannelIds`.
        /// </summary>
        void InitNewChannels();
        /// <summary>
        /// This name matches `IUsbFacade.ChangeGroupChannel`, which changes the channel groups used
        /// for USB synchronisation.
        /// </summary>
        void ChangeGroupChannel();

        #region GraphSetting

        /// <summary>
        /// Returns the chart display settings. `SetGraphSettings` is the matching setter.
        /// </summary>
        GraphSettings GetGraphSettings();
        void SetGraphSettings(GraphSettings data);

        #endregion GraphSetting

    }
}
