/*
 * Describes a link to one claimed USB interface. Init opens it, data moves over the bulk In and
 * Out endpoints or the control channel, and Close releases it. Transfers take a MemoryStream, a
 * Java NIO ByteBuffer or, for control requests, a byte array.
 */
using System.IO;
using Android.Hardware.Usb;

namespace UsbFlash.Android.Communication
{
    /// <summary>
    /// Интерфейс для взаимодействия с Usb устройствами.
    /// </summary>
    public interface IUsbCommunication
    {
        UsbEndpoint InEndpoint { get; }
        UsbEndpoint OutEndpoint { get; }
        UsbInterface UsbInterface { get; }

        /// <summary>
        /// Подключение к usb устройству.
        /// </summary>
        bool Init();

        int BulkOutTransfer(MemoryStream src);
        int BulkOutTransfer(Java.Nio.ByteBuffer src);

        int BulkInTransfer(MemoryStream dest);
        int BulkInTransfer(Java.Nio.ByteBuffer dest);

        /// <summary>
        /// In the shown implementation every transfer returns -2 before Init has opened a
        /// connection and -1 when the transfer fails.
        /// </summary>
        int ControlTransfer(UsbAddressing requestType, int request, int value, int index, MemoryStream buffer, int length);
        int ControlTransfer(UsbAddressing requestType, int request, int value, int index, Java.Nio.ByteBuffer buffer, int length);
        int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length);

        /// <summary>
        /// Сброс устройства.
        /// </summary>
        void ResetDevice();

        void ClearFeatureHalt(UsbEndpoint endpoint);

        /// <summary>
        /// Закрытие соединения.
        /// </summary>
        void Close();
    }
}
