using Registrator.Core;
using Registrator.Core.Extensions;
using Registrator.Core.Models.Managment;

namespace Registrator.UI.Models
{
    /// <summary>
    /// Plain field holder for a module's settings, kept so the edit screen can restore them.
    /// </summary>
    public class ModuleData
    {
        public ModuleData(string name, uint adders, uint timeOut, int protocol, string templateCode, int templateIndex,
            SerialSetup serialSetup, string tcpAddress, DataRateEnum serialSpeed, uint tcpPort)
        {
            Name = name;
            // Adders carries the device address, as its summary says.
            Adders = adders;
            TimeOut = timeOut;
            ProtocolIndex = protocol;
            TemplateCode = templateCode;
            TemplateIndex = templateIndex;
            SerialSetup = serialSetup;
            TcpAddress = tcpAddress;
            SerialSpeed = serialSpeed;
            TcpPort = tcpPort;
        }

        /// <summary>
        /// Название модуля
        /// </summary>
        public string Name;

        /// <summary>
        /// Адрес устройства
        /// </summary>
        public uint Adders;

        /// <summary>
        /// Время опроса
        /// </summary>
        public uint TimeOut;

        /// <summary>
        /// Индекс протокола
        /// </summary>
        public int ProtocolIndex;

        /// <summary>
        /// Код шаблона
        /// </summary>
        public string TemplateCode;

        /// <summary>
        /// Индекс шаблона
        /// </summary>
        public int TemplateIndex;

        /// <summary>
        /// Параметры канала последовательного порта (при подключении ModBus RTU)
        /// </summary>
        public SerialSetup SerialSetup;

        /// <summary>
        /// (IP) адрес устройства (при подключении ModBus TCP)
        /// </summary>
        public string TcpAddress;

        /// <summary>
        /// SerialSpeed applies to the serial link and TcpPort to the TCP link; each is kept
        /// whatever protocol is chosen.
        /// </summary>
        public DataRateEnum SerialSpeed;
        public uint TcpPort;
    }
}
