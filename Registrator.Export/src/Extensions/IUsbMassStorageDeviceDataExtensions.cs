/*
 * Builds a usb data record from a mass-storage device, using the UUID's hash code as the id and an
 * empty product name when no underlying device exists.
 */
using Registrator.DAL.Db.Models;
using UsbFlash.Android.Data;

namespace Registrator.Export.Extensions
{
    public static class IUsbMassStorageDeviceDataExtensions
    {
        public static IUsbData Data(this IUsbMassStorageDeviceData dev)
        {
            return new UsbData(
                dev.Device != null ? dev.Device.UsbDevice.DeviceId : dev.Uuid.GetHashCode(), 
                dev.Uuid,
                dev.ManufactureName, 
                dev.Device != null? dev.Device.UsbDevice.ProductName : "");
        }
    }
}
