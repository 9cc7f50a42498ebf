/*
 * Describes an input device template: the source parameter template plus a list of channels, each
 * with a name dictionary and the Modbus registers for its value, its maximum and its minimum.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Registrator.Core.Communication;

namespace Registrator.Core.Models.TemplateModels
{
    public class JalmenexInputDeviceTemplate : TemplateInfo
    {
        /// <summary> Ссылка на Template из файла описания </summary>
        public Template SourceTemplate { get; set; }

        /// <summary> Каналы </summary>
        public List<JalmenexTemplateChannel> Channels { get; set; }
    }

    public class JalmenexTemplateChannel
    {
        public Dictionary<string, string> Name { get; set; }

        public ModbusParameter ValueRegister { get; set;  }

        public ModbusParameter MaxValueRegister { get; set;  }

        public ModbusParameter MinValueRegister { get; set;  }
    }
}
