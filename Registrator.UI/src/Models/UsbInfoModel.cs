/*
 * Presents the capacity of a USB drive as bindable values: raw byte counts, their human-readable
 * forms, the used space and an estimate of remaining days. The device-based constructor and Update
 * fill the same fields from a UsbDevice in the same order. Both derive BusySpace as total minus
 * free and finish with CalculateShort, so the text forms match the current counts. The facades are
 * kept so Update can repeat the day estimate, and all setters are private, so values change only
 * through these paths.
 */
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Extensions;
using Registrator.Core.Settings;
using Registrator.Core.Usb;

namespace Registrator.UI.Models
{
    public class UsbInfoModel : MvxNotifyPropertyChanged
    {
        private string _uuid;

        public string Uuid
        {
            get => _uuid;
            private set
            {
                if (string.Equals(_uuid, value))
                    return;
                _uuid = value;
                RaisePropertyChanged(() => Uuid);
            }
        }

        private string _type;

        public string UsbType
        {
            get => _type;
            private set
            {
                if (string.Equals(_type, value))
                    return;
                _type = value;
                RaisePropertyChanged(() => UsbType);
            }
        }

        private string _fileSystem;

        public string FileSystem
        {
            get => _fileSystem;
            private set
            {
                if (string.Equals(_fileSystem, value))
                    return;
                _fileSystem = value;
                RaisePropertyChanged(() => FileSystem);
            }
        }

        private long _freeSpace;

        public long FreeSpace
        {
            get => _freeSpace;
            private set
            {
                if (_freeSpace == value)
                    return;
                _freeSpace = value;
                RaisePropertyChanged(() => FreeSpace);
            }
        }

        private string _shortFreeSpace;

        public string ShortFreeSpace
        {
            get => _shortFreeSpace;
            private set
            {
                if (string.Equals(_shortFreeSpace, value))
                    return;
                _shortFreeSpace = value;
                RaisePropertyChanged(() => ShortFreeSpace);
            }
        }

        private long _totalSpace;

        public long TotalSpace
        {
            get => _totalSpace;
            private set
            {
                if (_totalSpace == value)
                    return;
                _totalSpace = value;
                RaisePropertyChanged(() => TotalSpace);
            }
        }

        private string _shortTotalSpace;

        public string ShortTotalSpace
        {
            get => _shortTotalSpace;
            private set
            {
                if (string.Equals(_shortTotalSpace, value))
                    return;
                _shortTotalSpace = value;
                RaisePropertyChanged(() => ShortTotalSpace);
            }
        }

        private long _busySpace;

        public long BusySpace
        {
            get => _busySpace;
            private set
            {
                if (_busySpace == value)
                    return;
                _busySpace = value;
                RaisePropertyChanged(() => BusySpace);
            }
        }

        private string _shortBusySpace;

        public string ShortBusySpace
        {
            get => _shortBusySpace;
            private set
            {
                if (string.Equals(_shortBusySpace, value))
                    return;
                _shortBusySpace = value;
                RaisePropertyChanged(() => ShortBusySpace);
            }
        }

        private long _avialableDays;

        public long AvialableDays
        {
            get => _avialableDays;
            private set
            {
                if (_avialableDays == value)
                    return;
                _avialableDays = value;
                RaisePropertyChanged(() => AvialableDays);
            }
        }

        /// <summary>
        /// Leaves every count at zero and the strings null, so CalculateShort yields "0 B" for all
        /// three text forms until Update runs.
        /// </summary>
        public UsbInfoModel(IManagmentFacade managmentFacade, ISettingsFacade settingsFacade, IUsbFacade usbFacade)
        {
            _managmentFacade = managmentFacade;
            _settingsFacade = settingsFacade;
            _usbFacade = usbFacade;
            CalculateShort();
        }

        public UsbInfoModel(UsbDevice usbDevice, IManagmentFacade managmentFacade, ISettingsFacade settingsFacade,  IUsbFacade usbFacade)
        {
            Uuid = usbDevice.Uuid;
            FreeSpace = usbDevice.FreeSpace;
            TotalSpace = usbDevice.TotalSpace;
            // Uses the properties just assigned, so TotalSpace and FreeSpace must be set first;
            // for example, 8000 total and 3000 free give 5000 used.
            BusySpace = TotalSpace - FreeSpace;
            _managmentFacade = managmentFacade;
            _settingsFacade = settingsFacade;
            _usbFacade = usbFacade;
            // Days come from the CalculateDays extension on the free byte count, using the facade
            // parameters passed to this constructor.
            AvialableDays = usbDevice.FreeSpace.CalculateDays(managmentFacade, settingsFacade, usbFacade);
            // FileSystem is set to the constant "FAT" and is not read from the device.
            FileSystem = "FAT";
            CalculateShort();
        }

        public void Update(UsbDevice usbDevice)
        {
            Uuid = usbDevice.Uuid;
            FreeSpace = usbDevice.FreeSpace;
            TotalSpace = usbDevice.TotalSpace;
            BusySpace = TotalSpace - FreeSpace;
            // Same estimate as in the constructor but uses the stored facades, which both
            // constructors set, so Update works after either one.
            AvialableDays = usbDevice.FreeSpace.CalculateDays(_managmentFacade, _settingsFacade, _usbFacade);
            FileSystem = "FAT";
            CalculateShort();
        }

        /// <summary>
        /// Must run after the counts change, because the text properties are not recomputed on
        /// their own.
        /// </summary>
        private void CalculateShort()
        {
            ShortFreeSpace = FormatBytes(FreeSpace);
            ShortTotalSpace = FormatBytes(TotalSpace);
            ShortBusySpace = FormatBytes(BusySpace);
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024, moving one suffix up each time. Each
        /// step divides the truncated integer, so 1,600,000 gives 1562.5, then 1562/1024 ≈ 1.525,
        /// which is shown as "1.53 MB".
        /// </summary>
        private string FormatBytes(long bytes)
        {
            string[] Suffix = {"B", "KB", "MB", "GB", "TB"};
            int i;
            double dblSByte = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
                dblSByte = bytes / 1024.0;

            // The "0.##" format keeps at most two decimals and drops trailing zeros, so 1536
            // becomes "1.5 KB" and 1023 stays "1023 B"; the decimal separator follows the current
            // culture.
            return $"{dblSByte:0.##} {Suffix[i]}";
        }

        private readonly IManagmentFacade _managmentFacade;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IUsbFacade _usbFacade;
    }
}
