using Newtonsoft.Json;
using SQLite;
using System;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Measuring channel setup, stored with a caller-chosen int key and serialized to JSON with
    /// snake_case names.
    /// </summary>
    public class ChannelConfData : BaseIntConfData, IChannelConfData
    {
        // Поля 
        /// <summary>
        /// Номер канала
        /// </summary>
        [JsonProperty("number")]
        [Indexed]
        public int Number { get; set; }
        /// <summary>
        /// Наименование
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        [JsonProperty("device_id")]
        [Indexed]
        public int DeviceId { get; set; }
        /// <summary>
        /// Тип измерений
        /// </summary>
        [JsonProperty("measure_type")]
        public string MeasureType { get; set; }
        /// <summary>
        /// Код величины
        /// </summary>
        [JsonProperty("param_code")]
        public string ParamCode { get; set; }
        /// <summary>
        /// Цвет
        /// </summary>
        [JsonProperty("color")]
        public string Color { get; set; }
        /// <summary>
        /// Флаг записи измерений
        /// </summary>
        [JsonProperty("is_record")]
        public bool IsRecord { get; set; }
        /// <summary>
        /// Дата и время создания
        /// </summary>
        [JsonProperty("create_date_time")]
        public long CreateDateTime { get; set; }
        // Параметры тревог и предупреждений
        /// <summary>
        /// Верхний порог тревоги
        /// </summary>
        [JsonProperty("alarm_max_level")]
        public double AlarmMaxLevel { get; set; }
        /// <summary>
        /// Нижний порог тревоги
        /// </summary>
        [JsonProperty("alarm_min_level")]
        public double AlarmMinLevel { get; set; }
        /// <summary>
        /// Верхний порог предупреждения
        /// </summary>
        [JsonProperty("warning_max_level")]
        public double WarningMaxLevel { get; set; }
        /// <summary>
        /// Нижний порог предупрежедения
        /// </summary>
        [JsonProperty("warning_min_level")]
        public double WarningMinLevel { get; set; }
        /// <summary>
        /// Включить тревоги и предупреждения
        /// </summary>
        [JsonProperty("enable_alarm_warning")]
        public byte EnableAlarmWarning { get; set; }
        /// <summary>
        /// Флаг пометки на удаление
        /// </summary>
        [JsonProperty("mark_for_deletion")]
        public bool MarkForDeletion { get; set; }
        /// <summary>
        /// Дата и время удаления
        /// </summary>
        [JsonProperty("delete_date_time")]
        public long DeleteDateTime { get; set; }
        // Методы

        /// <summary>
        /// Конструктор класса описывающего настройки измерительного канала с идентификатором устройства -1
        /// </summary>
        public ChannelConfData() : base()
        {
            // -1 marks a channel not yet bound to a device; a JSON load leaves -1 if "device_id"
            // is missing.
            DeviceId = -1;
        }

        /// <summary>
        /// Конструктор класса описывающего настройки измерительного канала
        /// </summary>
        /// <param name="channelConfData"></param>
        public ChannelConfData(IChannelConfData channelConfData) : base(channelConfData.Id)
        {
            // Id comes from the base constructor, because Set copies all fields except Id.
            Set(channelConfData);
        }

        /// <summary>
        /// Конструктор класса, описывающего настройки измерительного канала
        /// </summary>
        /// <param name="id"></param>
        /// <param name="number">Номер канала</param>
        /// <param name="name">Наименование</param>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="measureType">Тип измерений</param>
        /// <param name="paramCode">Код величины</param>
        /// <param name="createDateTime">Дата и врем создания</param>
        /// <param name="color">Цвет</param>
        /// <param name="isRecord">Флаг записи измерительной информации</param>
        public ChannelConfData(
            int id, int number, string name, int deviceId, string measureType, string paramCode, long createDateTime, string color = "#000000", bool isRecord = true,
            byte enableAlarmWarning = 0) : base(id)
        {
            // Alarm and warning limits stay at 0.0, so this overload gives no real thresholds even
            // when enableAlarmWarning is nonzero.
            Number = number;
            Name = name;
            DeviceId = deviceId;
            MeasureType = measureType;
            ParamCode = paramCode;
            CreateDateTime = createDateTime;
            Color = color;
            IsRecord = isRecord;
            EnableAlarmWarning = enableAlarmWarning;
        }

        /// <summary>
        /// Конструктор класса, описывающего настройки измерительного канала
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <param name="name">Наименование</param>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="measureType">Тип измерений</param>
        /// <param name="paramCode">Код величины</param>
        /// <param name="createDateTime">Дата и врем создания</param>
        /// <param name="color">Цвет</param>
        /// <param name="isRecord">Флаг записи измерительной информации</param>
        public ChannelConfData(
            int number, string name, int deviceId, string measureType, string paramCode, long createDateTime, string color = "#000000", bool isRecord = true,
            byte enableAlarmWarning = 0)
        {
            // No id is given, so Id stays 0 and must be set before insert, since config keys are
            // not auto-incremented.
            Number = number;
            Name = name;
            DeviceId = deviceId;
            MeasureType = measureType;
            ParamCode = paramCode;
            CreateDateTime = createDateTime;
            Color = color;
            IsRecord = isRecord;
            EnableAlarmWarning = enableAlarmWarning;
        }

        /// <summary>
        /// Конструктор класса, описывающего настройки измерительного канала
        /// </summary>
        /// <param name="id"></param>
        /// <param name="number">Номер канала</param>
        /// <param name="name">Наименование</param>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="measureType">Тип измерений</param>
        /// <param name="paramCode">Код величины</param>
        /// <param name="createDateTime">Дата и время создания</param>
        /// <param name="alarmMinLevel">Нижний порог тревоги</param>
        /// <param name="alarmMaxLevel">Верхний порог тревоги</param>
        /// <param name="warningMinLevel">Нижний порог предупреждения</param>
        /// <param name="warningMaxLevel">Верхний порог предупреждения</param>
        /// <param name="color">Цвет</param>
        /// <param name="isRecord">Флаг записи измерительной информации</param>
        /// <param name="enableAlarmWarning">Включение тревог и предупреждений</param>
        /// <param name="markForDeletion">Помечен на удаление</param>
        public ChannelConfData(int id, int number, string name, int deviceId, string measureType, string paramCode, long createDateTime, double alarmMinLevel, double alarmMaxLevel, double warningMinLevel, double warningMaxLevel, string color = "#000000", bool isRecord = true,
            byte enableAlarmWarning = 0, bool markForDeletion = false) : base(id)
        {
            Number = number;
            Name = name;
            DeviceId = deviceId;
            MeasureType = measureType;
            ParamCode = paramCode;
            CreateDateTime = createDateTime;
            AlarmMinLevel = alarmMinLevel;
            AlarmMaxLevel = alarmMaxLevel;
            WarningMinLevel = warningMinLevel;
            WarningMaxLevel = warningMaxLevel;
            Color = color;
            IsRecord = isRecord;
            EnableAlarmWarning = enableAlarmWarning;
            MarkForDeletion = markForDeletion;
            // The delete time is taken at construction only when the mark is set; otherwise 0
            // means not deleted.
            DeleteDateTime = MarkForDeletion ? DateTime.Now.Ticks : 0;
        }

        /// <summary>
        /// Конструктор класса, описывающего настройки измерительного канала
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <param name="name">Наименование</param>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="measureType">Тип измерений</param>
        /// <param name="paramCode">Код величины</param>
        /// <param name="createDateTime">Дата и время создания</param>
        /// <param name="alarmMinLevel">Нижний порог тревоги</param>
        /// <param name="alarmMaxLevel">Верхний порог тревоги</param>
        /// <param name="warningMinLevel">Нижний порог предупреждения</param>
        /// <param name="warningMaxLevel">Верхний порог предупреждения</param>
        /// <param name="color">Цвет</param>
        /// <param name="isRecord">Флаг записи измерительной информации</param>
        /// <param name="enableAlarmWarning">Включение тревог и предупреждений</param>
        /// <param name="markForDeletion">Помечен на удаление</param>
        public ChannelConfData(int number, string name, int deviceId, string measureType, string paramCode, long createDateTime, double alarmMinLevel, double alarmMaxLevel, double warningMinLevel, double warningMaxLevel, string color = "#000000", bool isRecord = true,
            byte enableAlarmWarning = 0, bool markForDeletion = false)
        {
            Number = number;
            Name = name;
            DeviceId = deviceId;
            MeasureType = measureType;
            ParamCode = paramCode;
            CreateDateTime = createDateTime;
            AlarmMinLevel = alarmMinLevel;
            AlarmMaxLevel = alarmMaxLevel;
            WarningMinLevel = warningMinLevel;
            WarningMaxLevel = warningMaxLevel;
            Color = color;
            IsRecord = isRecord;
            EnableAlarmWarning = enableAlarmWarning;
            MarkForDeletion = markForDeletion;
            // Same rule as the id overload: the mark gives the current local ticks, no mark gives
            // 0.
            DeleteDateTime = MarkForDeletion ? DateTime.Now.Ticks : 0;
        }

        /// <summary>
        /// Сравнение на равенство
        /// </summary>
        /// <param name="channelConfData"></param>
        /// <returns></returns>
        public bool IsEqual(IChannelConfData channelConfData)
        {
            // Unlike AlarmData.IsEqual, Id is compared here too; doubles use exact ==, so 0.1+0.2
            // is not equal to 0.3.
            return Id == channelConfData.Id && Number == channelConfData.Number && Name == channelConfData.Name &&
                DeviceId == channelConfData.DeviceId && MeasureType == channelConfData.MeasureType && ParamCode == channelConfData.ParamCode &&
                CreateDateTime == channelConfData.CreateDateTime && AlarmMaxLevel == channelConfData.AlarmMaxLevel && AlarmMinLevel == channelConfData.AlarmMinLevel &&
                WarningMaxLevel == channelConfData.WarningMaxLevel && WarningMinLevel == channelConfData.WarningMinLevel && Color == channelConfData.Color &&
                IsRecord == channelConfData.IsRecord && EnableAlarmWarning == channelConfData.EnableAlarmWarning && MarkForDeletion == channelConfData.MarkForDeletion &&
                DeleteDateTime == channelConfData.DeleteDateTime;
        }

        /// <summary>
        /// Копирование данных
        /// </summary>
        /// <param name="channelConfData">Исходные данные</param>
        public void Set(IChannelConfData channelConfData)
        {
            // DeleteDateTime is copied as given, not recomputed from MarkForDeletion as the
            // constructors do.
            Number = channelConfData.Number;
            Name = channelConfData.Name;
            DeviceId = channelConfData.DeviceId;
            MeasureType = channelConfData.MeasureType;
            ParamCode = channelConfData.ParamCode;
            CreateDateTime = channelConfData.CreateDateTime;
            AlarmMaxLevel = channelConfData.AlarmMaxLevel;
            AlarmMinLevel = channelConfData.AlarmMinLevel;
            WarningMaxLevel = channelConfData.WarningMaxLevel;
            WarningMinLevel = channelConfData.WarningMinLevel;
            Color = channelConfData.Color;
            IsRecord = channelConfData.IsRecord;
            EnableAlarmWarning = channelConfData.EnableAlarmWarning;
            MarkForDeletion = channelConfData.MarkForDeletion;
            DeleteDateTime = channelConfData.DeleteDateTime;
        }
    }
}
