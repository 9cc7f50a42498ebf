// Stand-in for Mono.Android's Android.Hardware.Usb (Android is the host and is not on this machine): the USB
// manager lists the devices the host configures (none by default). UsbManager.Attach/Detach add or remove a
// device and broadcast the attach/detach intent to registered receivers, as the device does when a stick or
// adapter is plugged in. There is no USB bus here: transfers on a connection fail (-1).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Hardware.Usb
{
    [Flags]
    public enum UsbAddressing
    {
        Out = 0,
        XferControl = 0,
        XferIsochronous = 1,
        XferBulk = 2,
        XferInterrupt = 3,
        NumberMask = 15,
        In = 128,
        DirMask = 128,
    }

    public enum UsbClass
    {
        PerInterface = 0,
        Comm = 2,
        MassStorage = 8,
        CdcData = 10,
        VendorSpec = 255,
    }

    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        private static readonly List<UsbDevice> devices = new List<UsbDevice>();

        internal UsbManager()
        {
        }

        /// <summary>The devices plugged in now, as the host configured them (none by default).</summary>
        public static IReadOnlyList<UsbDevice> ConfiguredDevices
        {
            get
            {
                lock (devices)
                {
                    return devices.ToArray();
                }
            }
        }

        /// <summary>Host: plugs a device in and broadcasts USB_DEVICE_ATTACHED through the application context.</summary>
        public static void Attach(UsbDevice device)
        {
            lock (devices)
            {
                if (devices.Contains(device))
                {
                    return;
                }

                devices.Add(device);
            }

            Android.App.Application.Context.SendBroadcast(new Intent(ActionUsbDeviceAttached).PutExtra(ExtraDevice, device));
        }

        /// <summary>Host: unplugs a device and broadcasts USB_DEVICE_DETACHED through the application context.</summary>
        public static void Detach(UsbDevice device)
        {
            lock (devices)
            {
                if (!devices.Remove(device))
                {
                    return;
                }
            }

            Android.App.Application.Context.SendBroadcast(new Intent(ActionUsbDeviceDetached).PutExtra(ExtraDevice, device));
        }

        public IDictionary<string, UsbDevice> DeviceList => ConfiguredDevices.ToDictionary(d => d.DeviceName);

        /// <summary>The app may use every device that is plugged in.</summary>
        public bool HasPermission(UsbDevice device) => device != null && ConfiguredDevices.Contains(device);

        /// <summary>A connection to a plugged-in device, else null (as without permission or once unplugged).</summary>
        public UsbDeviceConnection OpenDevice(UsbDevice device) => HasPermission(device) ? new UsbDeviceConnection(device) : null;
    }

    public class UsbDevice : Java.Lang.Object
    {
        private static int nextId = 1001;
        private readonly UsbInterface[] interfaces;

        /// <summary>Host: a device as it would enumerate on the panel.</summary>
        public UsbDevice(string deviceName, int vendorId, int productId, string manufacturerName, string productName, params UsbInterface[] interfaces)
        {
            DeviceId = System.Threading.Interlocked.Increment(ref nextId);
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            ManufacturerName = manufacturerName;
            ProductName = productName;
            this.interfaces = interfaces ?? new UsbInterface[0];
        }

        public int DeviceId { get; }

        public string DeviceName { get; }

        public int VendorId { get; }

        public int ProductId { get; }

        public string ManufacturerName { get; }

        public string ProductName { get; }

        public int InterfaceCount => interfaces.Length;

        public UsbInterface GetInterface(int index) => interfaces[index];

        public override string ToString() => $"UsbDevice[{DeviceName},{VendorId:x4}:{ProductId:x4},{ManufacturerName},{ProductName}]";
    }

    public class UsbInterface : Java.Lang.Object
    {
        private readonly UsbEndpoint[] endpoints;

        public UsbInterface(int id, UsbClass interfaceClass, int interfaceSubclass, int interfaceProtocol, params UsbEndpoint[] endpoints)
        {
            Id = id;
            InterfaceClass = interfaceClass;
            InterfaceSubclass = interfaceSubclass;
            InterfaceProtocol = interfaceProtocol;
            this.endpoints = endpoints ?? new UsbEndpoint[0];
        }

        public int Id { get; }

        public UsbClass InterfaceClass { get; }

        public int InterfaceSubclass { get; }

        public int InterfaceProtocol { get; }

        public int EndpointCount => endpoints.Length;

        public UsbEndpoint GetEndpoint(int index) => endpoints[index];
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        public UsbEndpoint(int address, UsbAddressing type, int maxPacketSize)
        {
            Address = address;
            Type = type;
            MaxPacketSize = maxPacketSize;
        }

        public int Address { get; }

        public UsbAddressing Direction => (UsbAddressing)(Address & (int)UsbAddressing.DirMask);

        public UsbAddressing Type { get; }

        public int MaxPacketSize { get; }
    }

    /// <summary>No USB bus here: transfers fail (-1); claiming and releasing interfaces succeed.</summary>
    public class UsbDeviceConnection : Java.Lang.Object
    {
        internal UsbDeviceConnection(UsbDevice device)
        {
            Device = device;
        }

        internal UsbDevice Device { get; }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout) => -1;

        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length, int timeout) => -1;

        public bool ClaimInterface(UsbInterface intf, bool force) => true;

        public bool ReleaseInterface(UsbInterface intf) => true;

        public void Close()
        {
        }
    }
}
