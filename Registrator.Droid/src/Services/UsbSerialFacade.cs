/*
 * Opens serial streams to USB serial devices through a UsbSerialManager built from the Android
 * context. Attach and detach events from the manager keep a dictionary of devices keyed by
 * DeviceId. CreatePortStream asks the manager for the connected drivers and takes the first port
 * of the driver whose device id matches. It then configures baud rate, eight data bits, and the
 * parity and stop bits from the SerialSetup value. Finally it opens the port through a
 * UsbSerialWrapper and sets its timeouts.
 */
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;
using Hoho.Android.UsbSerial.Extensions;
using Modbus.IO;
using Registrator.Core.Models.Managment;
using Registrator.Core.Usb;
using SerialTester;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsbDevice = Android.Hardware.Usb.UsbDevice;

namespace Registrator.Droid.Services
{
    public class UsbSerialFacade : IUsbSerialFacade
    {
        /// <summary>
        /// Keyed by Android DeviceId; kept in step with the manager's attach and detach events.
        /// </summary>
        Dictionary<int, UsbDevice> Devices = new Dictionary<int, UsbDevice>();

        private IUsbSerialManager _manager;

        public UsbSerialFacade(Context context)
        {
            _manager = new UsbSerialManager(context);
            _manager.DeviceAttached += Manager_DeviceAttached;
            _manager.DeviceDetached += Manager_DeviceDetached;
        }

        private void Manager_DeviceDetached(object sender, UsbDevice e)
        {
            // Removing an id that is not present has no effect.
            Devices.Remove(e.DeviceId);
        }

        private void Manager_DeviceAttached(object sender, UsbDevice e)
        {
            // The indexer overwrites an existing entry, so a repeated attach with the same id does
            // not throw.
            Devices[e.DeviceId] = e;
        }

        public async Task<IStreamResource> CreatePortStream(int id, int baudRate, SerialSetup serialSetup)
        {
            // Queries the manager for the current driver list rather than reading Devices.
            var list = await _manager.GetConnectedDevices();
            var resource = new UsbSerialWrapper(CreateManager(GetPort(list,id), baudRate, serialSetup));
            // The port is opened with the manager's UsbManager before the timeouts are set.
            resource.Open(_manager.UsbManager);
            resource.ReadTimeout = 500;
            resource.WriteTimeout = 500;
            return resource;
        }

        /// <summary>
        /// Eight data bits; parity and stop bits come from the module's serial setup (8N1, 8O2 ...).
        /// </summary>
        private SerialInputOutputManager CreateManager(UsbSerialPort port, int baud, SerialSetup serialSetup)
        {
            var proto = new SerialInputOutputManager(port);
            proto.BaudRate = baud;
            proto.DataBits = 8;
            // Two stop bits only for the _8x2 setups. For example, _8E2 gives Two with Even
            // parity, and _8N1 gives One with no parity.
            proto.StopBits = serialSetup == SerialSetup._8N2 || serialSetup == SerialSetup._8O2 || serialSetup == SerialSetup._8E2 ? StopBits.Two : StopBits.One;
            proto.Parity = serialSetup == SerialSetup._8O1 || serialSetup == SerialSetup._8O2 ? Parity.Odd
                : serialSetup == SerialSetup._8E1 || serialSetup == SerialSetup._8E2 ? Parity.Even : Parity.None;

            return proto;
        }

        private UsbSerialPort GetPort(IList<IUsbSerialDriver> list, int id)
        {
            var dev = (from driver in list
                       where driver.Device.DeviceId == id
                       select driver)
                       .FirstOrDefault();

            // Returns null when no driver has the id or the driver has no ports. Otherwise it
            // returns the driver's first port.
            return dev?.Ports.FirstOrDefault();
        }

        public async Task<IList<int>> GetConnectedDevices()
        {
            // Returns the DeviceId of each connected driver, from a fresh query to the manager.
            return (await _manager.GetConnectedDevices()).Select(x => x.Device.DeviceId).ToList();
        }
    }
}
