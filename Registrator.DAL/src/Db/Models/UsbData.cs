/*
 * Records a USB device by Uuid, with its manufacturer and product names. The Uuid column is
 * indexed but not unique, so the table can hold several rows with the same Uuid.
 */
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class UsbData : BaseIntConfData, IUsbData
    {
        [IndexedAttribute]
        public string Uuid { get; set; }
        public string ManufactureName { get; set; }
        public string ProductName { get; set; }

        public UsbData() : base() { }

        public UsbData(IUsbData usb) :this(usb.Id,usb.Uuid, usb.ManufactureName,usb.ProductName) { }

        public UsbData(int id, string uuid, string manufactureName, string productName):base(id) {
            Uuid = uuid;
            ManufactureName = manufactureName;
            ProductName = productName;
        }

        /// <summary>
        /// Id is compared here, although Set never copies it.
        /// </summary>
        public bool IsEqual(IUsbData usbData)
        {
            return Id == usbData.Id
                && Uuid== usbData.Uuid
                && ManufactureName == usbData.ManufactureName
                && ProductName == usbData.ProductName;
        }

        public void Set(IUsbData usb){
            Uuid = usb.Uuid;
            ManufactureName = usb.ManufactureName;
            ProductName = usb.ProductName;
        }
    }
}
