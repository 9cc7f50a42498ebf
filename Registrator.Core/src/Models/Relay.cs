using System;

namespace Registrator.Core.Models
{
    /// <summary> Реле </summary>
    public class Relay
    {
        /// <summary> Идентификатор реле </summary>
        public int Id { get; }
        /// <summary> Идентификатор канала, к которому принадлежит реле </summary>
        public int ChannelId { get; private set; }
        /// <summary> Идентификатор устройства, к которому привязано реле </summary>
        public int DeviceId { get; private set; }
        /// <summary> Код параметра, к которому мы обращаемся для записи </summary>
        public string ParameterCode { get; private set; }
        /// <summary> Выражение </summary>
        public Expression Expression { get; private set; }
        /// <summary> Нужна ли запись в устройство? </summary>
        public bool IsNeedWrite { get; private set; }
        /// <summary> Какое значение нужно записать? </summary>
        public bool ValueToWrite { get; private set; }
        /// <summary> Код последней ошибки </summary>
        public int ErrorCode { get; private set; }
        /// <summary> Время последней записи </summary>
        public DateTime DateTime { get; private set; }
        public int Number { get; set; }

        /// <summary>
        /// lastValue and lastError restore the stored state; IsNeedWrite starts false, so nothing
        /// is written until PutValueToWrite is called.
        /// </summary>
        public Relay(int id, int channel_id, int device_id, int number, string param_code, Expression expression, bool lastValue, int lastError)
        {
            Id = id;
            ChannelId = channel_id;
            DeviceId = device_id;
            ParameterCode = param_code;
            Expression = expression;
            ValueToWrite = lastValue;
            ErrorCode = lastError;
            Number = number;
        }

        /// <summary> Помечает значение для записи в устройство </summary>
        /// <param name="value"> Значение </param>
        public void PutValueToWrite(bool value)
        {
            ValueToWrite = value;
            IsNeedWrite = true;
        }

        /// <summary> Помечает как не требующий записи </summary>
        public void NoNeedToWrite(int errorCode)
        {
            IsNeedWrite = false;
        }

        /// <summary> Заносит результат записи в реле </summary>
        /// <param name="dt">Время записи</param>
        /// <param name="errorCode">Код возвращаемой ошибки</param>
        public void PutWriteResult(DateTime dt, int errorCode)
        {
            DateTime = dt;
            ErrorCode = errorCode;
        }

        public void ClearErrorState()
        {
            ErrorCode = 0;
        }
    }
}
