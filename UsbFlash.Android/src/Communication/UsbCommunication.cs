using System;
using Jalmenex.Base.Extensions;
using Jalmenex.Base.Android.Extensions;
using Android.Hardware.Usb;
using System.IO;
using System.Linq;

namespace UsbFlash.Android.Communication
{
    /// <summary>
    /// Для взаимодействия с Usb устройствами. 
    /// На основе java библиотеки java-libnsb.
    /// </summary>
    internal class UsbCommunication : IUsbCommunication
    {
        #region Fields

        /// <summary>
        /// The manager and device are kept so that InitUsbConnection can open the device later. The
        /// constructor opens nothing.
        /// </summary>
        private readonly UsbManager usbManager;
        private readonly UsbDevice usbDevice;

        /// <summary>
        /// Null until Init succeeds and null again after Close. Every transfer checks it and
        /// returns -2 while it is null, which callers can tell apart from the -1 that a failed
        /// transfer returns.
        /// </summary>
        private UsbDeviceConnection deviceConnection;

        /// <summary>
        /// Timeout in milliseconds for every bulk and control transfer: 5000 ms is 5 s.
        /// </summary>
        private const int TRANSFER_TIMEOUT = 5000;

        #endregion

        #region Properties

        /// <summary>
        /// The endpoints and interface are fixed at construction. Init can reopen the connection,
        /// but always against these same objects.
        /// </summary>
        public UsbEndpoint InEndpoint { get; }
        public UsbEndpoint OutEndpoint { get; }
        public UsbInterface UsbInterface { get; }

        #endregion

        #region Constructors

        #region Public methods

        /// <summary>
        /// Создание экземпляра.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="device"></param>
        /// <param name="usbInterface"></param>
        /// <param name="outEndpoint"></param>
        /// <param name="inEndpoint"></param>
        public UsbCommunication(UsbManager manager, UsbDevice device, UsbInterface usbInterface, UsbEndpoint outEndpoint, UsbEndpoint inEndpoint)
        {
            // Only references are stored here. Nothing touches the device until Init.
            usbManager = manager;
            usbDevice = device;
            UsbInterface = usbInterface;
            OutEndpoint = outEndpoint;
            InEndpoint = inEndpoint;
        }
        #endregion

        #endregion

        #region Methods
        #region Public methods
        
        /// <summary>
        /// Подключение к usb устройству.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Returns false if the device could not be opened or the interface could not be
            // claimed.
            return InitUsbConnection();
        }

        /// <summary>
        /// Выполняет запрос на чтение данных от входящего endpoint usb-устройства.
        /// </summary>
        /// <param name="dest">Буфер, куда будут помещены данные от устройства.</param>
        /// <returns>Возвращает количество переданных байтов либо -1, если ошибка.</returns>
        public int BulkInTransfer(MemoryStream dest)
        {
            // -2 means there is no open connection, as opposed to -1 for a failed transfer.
            if (deviceConnection == null)
                return -2;

            var destPos = dest.Position;
            // The temporary array is sized by the stream's RemainingCapacity, and the transfer
            // asks for that many bytes.
            var buffer = new byte[dest.RemainingCapacity()];
            var bufferLen = deviceConnection.BulkTransfer(InEndpoint, buffer, 0, buffer.Length, TRANSFER_TIMEOUT);
            // On failure the stream is left untouched.
            if (bufferLen == -1)
                return bufferLen;

            dest.Write(buffer, 0, bufferLen);
            // The position is set to just after the received bytes, whatever Write left it at. For
            // example, a start of 512 with 31 bytes received gives 543.
            dest.Seek(destPos + bufferLen, SeekOrigin.Begin);

            return bufferLen;
        }

        /// <summary>
        /// Выполняет запрос на чтение данных от входящего endpoint usb-устройства.
        /// </summary>
        /// <param name="dest">Буфер, куда будут помещены данные от устройства.</param>
        /// <returns>Возвращает количество переданных байтов либо -1, если ошибка (буфер полон).</returns>
        public int BulkInTransfer(Java.Nio.ByteBuffer dest)
        {
            if (deviceConnection == null)
                return -2;

            // Position and remaining are taken before the transfer. Array() needs a buffer backed
            // by an accessible array.
            var destPos = dest.Position();
            var remaining = dest.Remaining();
            var buffer = dest.Array();

            // Device data lands directly in the backing array, starting at the buffer's current
            // position.
            var bufferLen = deviceConnection.BulkTransfer(InEndpoint, buffer, destPos, remaining, TRANSFER_TIMEOUT);
            if (bufferLen == -1)
                return bufferLen;

            dest.Position(destPos + bufferLen);

            return bufferLen;
        }

        /// <summary>
        /// Выполняет запрос на запись данных в исходящий endpoint usb-устройства.
        /// </summary>
        /// <param name="src">Буфер, из которого будут получены данные для устройства.</param>
        /// <returns>Возвращает количество переданных байтов либо -1, если ошибка.</returns>
        public int BulkOutTransfer(MemoryStream src)
        {
            if (deviceConnection == null)
                return -2;

            var srcPos = src.Position;
            // ToArray copies the stream contents. Sending starts at the current position, so that
            // position must point at the data still to be sent.
            var buffer = src.ToArray();

            var bufferLen = deviceConnection.BulkTransfer(OutEndpoint, buffer, (int)srcPos, (int)(src.Length - srcPos), TRANSFER_TIMEOUT);
            if (bufferLen == -1)
                return bufferLen;

            // The position advances only by the bytes actually sent, so a partial send can be
            // continued with another call.
            src.Seek(srcPos + bufferLen, SeekOrigin.Begin);

            return bufferLen;
        }

        /// <summary>
        /// Выполняет запрос на запись данных в исходящий endpoint usb-устройства.
        /// </summary>
        /// <param name="src">Буфер, из которого будут получены данные для устройства.</param>
        /// <returns>Возвращает количество переданных байтов либо -1, если ошибка (буфер пуст).</returns>
        public int BulkOutTransfer(Java.Nio.ByteBuffer src)
        {
            if (deviceConnection == null)
                return -2;

            var srcPos = src.Position();
            var remaining = src.Remaining();
            var buffer = src.Array();

            // The transfer reads straight from the backing array at the buffer's current position.
            var bufferLen = deviceConnection.BulkTransfer(OutEndpoint, buffer, srcPos, remaining, TRANSFER_TIMEOUT);
            if (bufferLen == -1)
                return bufferLen;

            // The position advances by the bytes actually sent, so the remaining bytes shrink by
            // the same amount.
            src.Position(src.Position() + bufferLen);

            return bufferLen;
        }

        /// <summary>
        /// Выполняет запрос данных от устройства по control-каналу.
        /// </summary>
        /// <param name="requestType">Характеристики запроса.</param>
        /// <param name="request">Идентификатор запроса.</param>
        /// <param name="value">Значение запроса.</param>
        /// <param name="index">Индекс запроса.</param>
        /// <param name="buffer">Буфер, куда будут помещены данные со входящим значением длины.</param>
        /// <param name="length">Длина, которую необходимо прочитать.</param>
        /// <returns>Возвращает количество байтов, которое было получено либо -1, если ошибка.</returns>
        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, MemoryStream buffer, int length)
        {
            if (deviceConnection == null)
                return -2;

            // A temporary array is sized by the stream's RemainingCapacity, and only length bytes
            // are requested into it.
            var destBuffer = new byte[buffer.RemainingCapacity()];
            var controlLen = deviceConnection.ControlTransfer(
                requestType, request, value, index, destBuffer, length, TRANSFER_TIMEOUT);

            if (controlLen == -1)
                return controlLen;

            buffer.Write(destBuffer, 0, controlLen);

            return controlLen;
        }

        /// <summary>
        /// Выполняет запрос данных от устройства по control-каналу.
        /// </summary>
        /// <param name="requestType">Характеристики запроса.</param>
        /// <param name="request">Идентификатор запроса.</param>
        /// <param name="value">Значение запроса.</param>
        /// <param name="index">Индекс запроса.</param>
        /// <param name="buffer">Буфер, куда будут помещены данные со входящим значением длины.</param>
        /// <param name="length">Длина, которую необходимо прочитать.</param>
        /// <returns>Возвращает количество байтов, которое было получено либо -1, если ошибка.</returns>
        public int ControlTransfer(
            UsbAddressing requestType, int request, int value, int index, Java.Nio.ByteBuffer buffer, int length)
        {
            if (deviceConnection == null)
                return -2;

            // The temporary array is sized by the buffer's remaining bytes, and only length bytes
            // are requested.
            var destBuffer = new byte[buffer.Remaining()];
            var controlLen = deviceConnection.ControlTransfer(
                requestType, request, value, index, destBuffer, length, TRANSFER_TIMEOUT);

            if (controlLen == -1)
                return controlLen;

            buffer.Put(destBuffer, 0, controlLen);

            return controlLen;
        }

        /// <summary>
        /// A pass-through with no copying. It returns the byte count, -1 on a failed transfer, or
        /// -2 without a connection.
        /// </summary>
        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length)
        {
            if (deviceConnection == null)
                return -2;

            return deviceConnection.ControlTransfer(
                requestType, request, value, index, buffer, length, TRANSFER_TIMEOUT);
        }

        /// <summary>
        /// Сброс устройства.
        /// </summary>
        public void ResetDevice()
        {
            // Without an open connection there is nothing to reset.
            if (deviceConnection == null)
                return;

            // Переподключаем интерфейс
            deviceConnection.ReleaseInterface(UsbInterface);
            // Releasing and reclaiming with force: true detaches any kernel driver from the
            // interface again.
            deviceConnection.ClaimInterface(UsbInterface, true);
        }

        public void ClearFeatureHalt(UsbEndpoint endpoint) { }

        /// <summary>
        /// Закрытие соединения.
        /// </summary>
        public void Close()
        {
            // Safe to call repeatedly, because the connection is set to null after the first
            // close.
            CloseUsbConnection();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Подключение к usb устройству.
        /// </summary>
        /// <returns></returns>
        private bool InitUsbConnection()
        {
            // OpenDevice gives null without permission or once the device is gone. The connection
            // is kept even if the claim fails, so Close can still release it.
            deviceConnection = usbManager.OpenDevice(usbDevice);
            return deviceConnection != null && deviceConnection.ClaimInterface(UsbInterface, force: true);
        }

        /// <summary>
        /// Закрытие соединения с usb устройством.
        /// </summary>
        private void CloseUsbConnection()
        {
            if (deviceConnection == null)
                return;

            // The interface is released before the connection is closed. Setting the field to null
            // makes later transfers return -2.
            deviceConnection.ReleaseInterface(UsbInterface);
            deviceConnection.Close();

            deviceConnection = null;
        }
        #endregion
        #endregion

    }
}
