/*
 * Holds one alarm as the core layer sees it and converts it to and from the data layer's alarm
 * record. Models built for new alarms carry Id -1 until the store assigns one, while models read
 * from the store carry its id and its active and read flags. Dates are stored as tick counts and
 * rebuilt from them. The flags written back are supplied by the caller rather than taken from the
 * model.
 */
using Registrator.Core.Triggers;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;

namespace Registrator.Core {
    public class AlarmModel {
        /// <summary>
        /// Id тревоги
        /// </summary>
        public long Id {
            // The setter lets the manager assign the store id after creating a new alarm. A value
            // of -1 means the alarm has not been stored yet.
            get;
            set;
        }

        /// <summary>
        /// Ключ помехи
        /// </summary>
        public string Key {
            get;
        }

        /// <summary>
        /// Дата регистрации помехи
        /// </summary>
        public DateTime DateTime {
            get;
        }

        /// <summary>
        /// Сообщение о помехе
        /// </summary>
        public string Message {
            get;
        }

        /// <summary>
        /// Канал о котором идет речь
        /// </summary>
        public byte ChannelNumber {
            get;
        }

        /// <summary>
        /// Категория тревоги
        /// </summary>
        public int EventCategory {
            get;
        }

        /// <summary>
        /// Тип тревоги
        /// </summary>
        public int EventType {
            get;
        }

        /// <summary>
        /// Builds a new alarm: Id starts at -1, and IsActive and IsReaded keep their default false
        /// until the alarm is written with explicit flags. The event type parameter comes before
        /// the category.
        /// </summary>
        internal AlarmModel(TriggerKeyWrapper keyWrapper, DateTime dt, string message, byte channelNumber, int eventType, int eventCategory) {
            Key = keyWrapper.Key;
            DateTime = dt;
            Message = message;
            ChannelNumber = channelNumber;
            Id = -1;
            EventCategory = eventCategory;
            EventType = eventType;
        }

        /// <summary>
        /// Rebuilds an alarm from stored fields. Unlike the other constructor, the channel number
        /// comes before the message.
        /// </summary>
        internal AlarmModel(string key, DateTime dt, byte channelNumber, string message, long id, bool isActive, bool isReaded, int eventType, int eventCategory) {
            Key = key;
            DateTime = dt;
            Message = message;
            Id = id;
            IsActive = isActive;
            IsReaded = isReaded;
            ChannelNumber = channelNumber;
            EventCategory = eventCategory;
            EventType = eventType;
        }

        /// <summary>
        /// Активна ли тревога
        /// </summary>
        public bool IsActive {
            get;
        }

        /// <summary>
        /// Прочитан ли сигнал
        /// </summary>
        public bool IsReaded {
            get;
        }

        /// <summary>
        /// Получить из IAlarmData
        /// </summary>
        /// <param name="alarmData"></param>
        /// <returns></returns>
        public static AlarmModel FromDbModel(IAlarmData alarmData) {
            // The stored DateTime is a tick count and is turned back into a DateTime here.
            // ToDbModel writes DateTime.Ticks, so the value round-trips.
            return new AlarmModel(alarmData.Tag, new DateTime(alarmData.DateTime), alarmData.ChannelNumber, alarmData.Message, alarmData.Id, alarmData.IsActive, alarmData.IsReaded, alarmData.EventType, alarmData.EventCategory);
        }


        /// <summary>
        /// Получить из IAlarmData
        /// </summary>
        /// <param name="alarmData"></param>
        /// <returns></returns>
        public static IEnumerable<AlarmModel> FromDbModels(IEnumerable<IAlarmData> alarmData) {
            // The conversion runs eagerly into a list, so the result does not depend on later
            // enumeration of the source sequence.
            var result = new List<AlarmModel>();
            foreach (var item in alarmData) {
                result.Add(FromDbModel(item));
            }

            return result;
        }

        /// <summary>
        /// Конвертирует данный объект в данные менеджера БД
        /// </summary>
        /// <param name="isReaded"></param>
        /// <param name="isActive"></param>
        /// <returns></returns>
        public IAlarmData ToDbModel(bool isReaded, bool isActive) {
            // An Id of -1 selects the record constructor without an id, for rows not yet stored;
            // any other Id is passed to the record as an int. The read time is the current ticks
            // when isReaded is true and 0 otherwise, so a read alarm gets a fresh read time on
            // every conversion.
            if (Id == -1) {
                return new AlarmData(
                    DateTime.Ticks,
                    Key,
                    Message,
                    ChannelNumber,
                    EventType,
                    EventCategory,
                    isActive,
                    isReaded,
                    isReaded ? System.DateTime.Now.Ticks : 0
                );
            }
            else {
                return new AlarmData(
                  (int)Id,
                  DateTime.Ticks,
                  Key,
                  Message,
                  ChannelNumber,
                  EventType,
                  EventCategory,
                  isActive,
                  isReaded,
                  isReaded ? System.DateTime.Now.Ticks : 0
              );
            }
        }
    }
}
