using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Registrator.Core.Models.TemplateModels
{
    /// <summary>
    /// One device register as described in a template file; the snake_case keys must match the
    /// template JSON.
    /// </summary>
    public class Parameter
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Формат значения. Определяет его тип и который байт младший: 0x0 - dec_be; 0x1 - dec_le; 0x2, 0x3 - hex;
        /// 0x4 - bcd_be; 0x5 - bcd_le; 0x10 - float_be; 0x11 - float_le; 0x20 - int16_be; 0x21 - int16_le;
        /// 0x30 - shortfloat_be; 0x31 - shortfloat_le; 0x40 - bit - используется вместе с битовой маской;
        /// 0x70 - sumin_status - только для парамеров каналов; 0x80 - temp_analog
        /// </summary>
        [JsonProperty("format")]
        public long Format { get; set; }

        /// <summary> Функция чтения для регистра параметра - 0x03 или 0x04 </summary>
        [JsonProperty("read_function")]
        public long Function { get; set; }

        /// <summary> Формат регистров, т.е. Первый ли регистр старшее слово? Т.е. биги или littleEndian - 0x0 - биг; 0x1 - littleEndian </summary>
        [JsonProperty("modbus_format")]
        public long ModbusFormat { get; set; }

        /// <summary> Если true - то младший регистр идёт первым в полученной посылке - SwapRegisters равен false </summary>
        [JsonProperty("register_least_byte_first")]
        public bool RegisterLeastByteFirst { get; set; }

        /// <summary> Если true - то младший регистр идёт первым в полученных данных - SwapRegisters равен false </summary>
        [JsonProperty("least_register_first")]
        public bool LeastRegisterFirst { get; set; }

        /// <summary>
        /// Null means the parameter cannot be written.
        /// </summary>
        [JsonProperty("write_function")]
        public Nullable<long> WriteFunction { get; set; }

        [JsonProperty("category_id")]
        public long CategoryId { get; set; }

        [JsonProperty("name")]
        public Dictionary<string, string> Name { get; set; }

        /// <summary>
        ///  Например: T - температура; A1 - канал аналогового входа 1; H - влажность и т.д. - Если параметр привязан к устройству
        /// </summary>
        [JsonProperty("tag")]
        public string Tag { get; set; }

        /// <summary> Формат выставляемы на устройстве настроек, при обращение к параметру </summary>
        [JsonProperty("device_format")]
        public string DeviceDataFormat { get; set; }

        /// <summary>
        ///  Точность после запятой
        /// </summary>
        [JsonProperty("precision")]
        public int Precision { get; set; }

        /// <summary>
        ///  Множитель, если больше 1 - то делим, если меньше 1 - то умножаем
        /// </summary>
        [JsonProperty("multiplier")]
        public double Multiplier { get; set; }

        /// <summary>
        ///  Нужно ли использовать битовую маску. Если да, то формат у значения должен быть 0x40
        /// </summary>
        [JsonProperty("bitmask_enabled")]
        public bool BitmaskEnable { get; set; }

        /// <summary>
        /// Битовая маска. Позиция бита для проверки от 0 до 15
        /// </summary>
        [JsonProperty("bitmask_value")]
        public ushort BitmaskPosition { get; set; }
    }

    /// <summary>
    /// Reads longs stored as JSON strings, e.g. "42" gives 42; a non-numeric string throws.
    /// </summary>
    internal class ParseStringConverter : JsonConverter
    {
        public static readonly ParseStringConverter Singleton = new ParseStringConverter();

        public override bool CanConvert(Type t) => t == typeof(long) || t == typeof(long?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (long.TryParse(serializer.Deserialize<string>(reader), out var l))
            {
                return l;
            }
            throw new Exception("Cannot unmarshal type long");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            // Writes the number back as a string, so it reads back the same way.
            var value = (long)untypedValue;
            serializer.Serialize(writer, value.ToString());
            return;
        }
    }
}
