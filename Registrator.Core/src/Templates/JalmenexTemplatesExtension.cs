/*
 * Converts stored templates into Modbus device templates and back. ToJalmenexInputDeviceTemplate
 * builds one channel per template parameter through ToModbusParameter and takes its descriptive
 * fields from the TemplateInfo, while ToTemplateParameter turns a ModbusParameter back into a
 * template parameter. Both directions use DeviceFormatToDataType and DataTypeToDeviceFormato to
 * translate data format names, and they share the same flag-to-endianness rule. Because of this, a
 * parameter passed through both conversions keeps its address value, its function numbers, its
 * byte orders and any known data format.
 */
using Registrator.Core.Communication;
using Registrator.Core.Common;
using Registrator.Core.Models.TemplateModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Registrator.Core.Templates
{
    public static class JalmenexTemplatesExtension
    {
        /// <summary>
        /// Each channel's Name is the parameter's own Name object, whereas ToModbusParameter builds
        /// a new dictionary for the register. SourceTemplate keeps a reference to the template that
        /// was passed in.
        /// </summary>
        public static JalmenexInputDeviceTemplate ToJalmenexInputDeviceTemplate(this Template template, TemplateInfo info)
        {
            var channels = new List<JalmenexTemplateChannel>();


            // One channel per parameter, in template order; each channel's name is the parameter's
            // name dictionary.
            foreach (var p in template.Parameters)
            {
                channels.Add(new JalmenexTemplateChannel()
                {
                    Name = p.Name,
                    ValueRegister = p.ToModbusParameter()
                });
            }

            return new JalmenexInputDeviceTemplate()
            {
                Channels = channels,
                Code = info.Code,
                Description = info.Description,
                DeviceName = info.DeviceName,
                FileName = info.FileName,
                SourceTemplate = template,
                SupportedProtocols = info.SupportedProtocols
            };

        }

        /// <summary>
        /// Address is hex text with no prefix, so "1A" becomes 26, and non-hex text or a value
        /// above FFFF throws. A null WriteFunction becomes 0 before the cast. A true
        /// LeastRegisterFirst or RegisterLeastByteFirst selects BigEndian and false selects
        /// LittleEndian, and ToTemplateParameter reverses this same rule.
        /// </summary>
        public static ModbusParameter ToModbusParameter(this Parameter p)
        {
            return new ModbusParameter(
                  p.Code,
                  ushort.Parse(p.Address, NumberStyles.HexNumber),
                  p.Name.ToDictionary(x => x.Key, x => x.Value),
                  DeviceFormatToDataType(p.DeviceDataFormat),
                  (ModbusReadFunction)(int)p.Function,
                  (ModbusWriteFunction)(int)(p.WriteFunction ?? 0),
                  p.LeastRegisterFirst ? MiscUtil.Conversion.Endianness.BigEndian : MiscUtil.Conversion.Endianness.LittleEndian,
                  p.RegisterLeastByteFirst ? MiscUtil.Conversion.Endianness.BigEndian : MiscUtil.Conversion.Endianness.LittleEndian,
                    p.BitmaskEnable,
                p.BitmaskPosition,
                p.Precision,
                p.Multiplier
                  );
        }
        /// <summary>
        /// Address is written as four uppercase hex digits, so 26 becomes "001A", which
        /// ToModbusParameter parses back to 26. Both functions are stored as their int values, and
        /// a write function of 0 is kept as 0, not null.
        /// </summary>
        public static Parameter ToTemplateParameter(this ModbusParameter param)
        {
            return new Parameter()
            {
                Name = param.Name.ToDictionary(x => x.Key, x => x.Value),
                Address = param.Address.ToString("X4"),
                Function = (int)param.ReadFunction,
                WriteFunction = (int)param.WriteFunction,
                LeastRegisterFirst = param.RegistersOrder == MiscUtil.Conversion.Endianness.BigEndian,
                RegisterLeastByteFirst = param.BytesOrder == MiscUtil.Conversion.Endianness.BigEndian,
                DeviceDataFormat = DataTypeToDeviceFormato(param.DataType),
                Multiplier = param.Multiplier,
                Precision = param.Precision,
                Code = param.Code,
                BitmaskEnable = param.BitmaskEnable,
                BitmaskPosition = param.BitmaskNumber,
            };

        }

        public static class Tags
        {
            public static readonly string ValueReg = "value";
            public static readonly string ValueMax = "ain.h";
            public static readonly string ValueMin = "ain.l";
        }

        public static Common.DataType DeviceFormatToDataType(string dataType)
        {
            // Matching ignores case; any unknown name, including a misspelling, falls back to
            // Uint16 without error. A null name throws.
            switch (dataType.ToLower())
            {
                case "bool":
                    // "bool" is kept as an 8-bit unsigned value and maps back to "bool".
                    return DataType.Uint8;
                case "uint16":
                    return DataType.Uint16;
                case "int16":
                    return DataType.Int16;
                case "uint32":
                    return DataType.Uint32;
                case "int32":
                    return DataType.Int32;
                case "double":
                    return DataType.Double64;
                case "float":
                    return DataType.Float32;
                default:
                    return DataType.Uint16;
            }


        }
        /// <summary>
        /// This reverses DeviceFormatToDataType for the seven named types, so a known name survives
        /// a round trip in lower case; for example, "Float" becomes Float32 and then "float".
        /// </summary>
        public static string DataTypeToDeviceFormato(Common.DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Uint8:
                    return "bool";
                case DataType.Uint16:
                    return "uint16";
                case DataType.Uint32:
                    return "uint32";
                case DataType.Int16:
                    return "int16";
                case DataType.Int32:
                    return "int32";
                case DataType.Float32:
                    return "float";
                case DataType.Double64:
                    return "double";
                default:
                    // Data types with no name of their own are written as "uint16", so they come
                    // back as Uint16.
                    return "uint16";
            }


        }

    }
}
