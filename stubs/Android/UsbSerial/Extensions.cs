// Stand-in for Hoho.Android.UsbSerial.Extensions (Android is the host and is not on this machine): the
// USB-serial manager, which lists drivers for the configured USB devices and tells of serial devices plugged
// in or out (from the system's attach/detach broadcasts), and the I/O manager that opens a port with its
// line settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;

namespace Hoho.Android.UsbSerial.Extensions
{
    public interface IUsbSerialManager
    {
        event EventHandler<UsbDevice> DeviceAttached;

        event EventHandler<UsbDevice> DeviceDetached;

        UsbManager UsbManager { get; }

        Task<IList<IUsbSerialDriver>> GetConnectedDevices();
    }

    public class UsbSerialManager : IUsbSerialManager
    {
        public UsbSerialManager(Context context)
        {
            UsbManager = (UsbManager)context.GetSystemService(Context.UsbService);
            var filter = new IntentFilter(UsbManager.ActionUsbDeviceAttached);
            filter.AddAction(UsbManager.ActionUsbDeviceDetached);
            context.RegisterReceiver(new Receiver(this), filter);
        }

        public event EventHandler<UsbDevice> DeviceAttached;

        public event EventHandler<UsbDevice> DeviceDetached;

        public UsbManager UsbManager { get; }

        public Task<IList<IUsbSerialDriver>> GetConnectedDevices()
        {
            IList<IUsbSerialDriver> drivers = UsbManager.DeviceList.Values
                .Where(UsbSerialDriver.IsSerial)
                .Select(d => (IUsbSerialDriver)new UsbSerialDriver(d))
                .ToList();
            return Task.FromResult(drivers);
        }

        private sealed class Receiver : BroadcastReceiver
        {
            private readonly UsbSerialManager manager;

            internal Receiver(UsbSerialManager manager)
            {
                this.manager = manager;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (!(intent.GetParcelableExtra(UsbManager.ExtraDevice) is UsbDevice device) || !UsbSerialDriver.IsSerial(device))
                {
                    return;
                }

                if (intent.Action == UsbManager.ActionUsbDeviceAttached)
                {
                    manager.DeviceAttached?.Invoke(manager, device);
                }
                else if (intent.Action == UsbManager.ActionUsbDeviceDetached)
                {
                    manager.DeviceDetached?.Invoke(manager, device);
                }
            }
        }
    }

    public class SerialInputOutputManager
    {
        public SerialInputOutputManager(UsbSerialPort port)
        {
            Port = port;
        }

        public UsbSerialPort Port { get; }

        public int BaudRate { get; set; } = 9600;

        public int DataBits { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public Parity Parity { get; set; } = Parity.None;

        public bool IsOpen { get; private set; }

        /// <summary>Opens the device through the USB manager, then the port with the line settings.</summary>
        public void Open(UsbManager usbManager)
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("Already open");
            }

            var connection = usbManager.OpenDevice(Port.Driver.Device)
                             ?? throw new Java.IO.IOException("Failed to open the USB device.");
            Port.Open(connection);
            Port.SetParameters(BaudRate, DataBits, StopBits, Parity);
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;
            Port.Close();
        }
    }
}
