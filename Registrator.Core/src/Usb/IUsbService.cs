/*
 * Holds a USB storage device's identifier, mount path, and free and total space, fixed at
 * construction. The event data pairs the previous and the new device with a Safe flag that
 * defaults to true and, unlike the device properties, can be changed after creation.
 */
using System;
using Registrator.Core.Models;

namespace Registrator.Core.Usb
{
    public class UsbDevice
    {
        public String Uuid { get; }
        public String Path { get; }
        public long  FreeSpace { get; }
        public long  TotalSpace { get; }


        public UsbDevice(String uuid, String path, long freeSpace, long totalSpace)
        {
            Uuid = uuid;
            Path = path;
            FreeSpace = freeSpace;
            TotalSpace = totalSpace;
        }
    }

    public class UsbChangedEventArgs : EventArgs
    {
        public UsbDevice OlsUsb { get; }
        public UsbDevice NewUsb { get; }

        public bool Safe { get; set; }

        public UsbChangedEventArgs(UsbDevice oldUsb, UsbDevice newUsb, bool safe = true)
        {
            OlsUsb = oldUsb;
            NewUsb = newUsb;
            Safe = safe;
        }
    }
}
