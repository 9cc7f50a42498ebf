/*
 * Wraps one USB mass-storage device and fills in its size figures. Init checks permission, waits,
 * then calls SetupDevice up to four times with growing delays. With isSystem, sizes come from
 * StatFs on the mount path; otherwise the device is opened directly, its LUNs are read as SCSI
 * block devices for partitions, and the first partition's file system gives the sizes, falling
 * back to StatFs when none is found.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Hardware.Usb;
using Jalmenex.Base;
using UsbFlash.Android.Communication;
using UsbFlash.Android.Driver.Scsi;
using UsbFlash.Android.Manager;
using UsbFlash.Android.Partition;

namespace UsbFlash.Android.Data
{
    internal sealed class UsbMassStorageDevice : IUsbMassStorageDevice
    {
        #region Fields

        /// <summary>
        /// Backing field for Capacity; zero or less means not yet known, and -1 marks a failed
        /// StatFs lookup.
        /// </summary>
        private long capacity;

        private readonly UsbManager usbManager;
        private readonly UsbEndpoint inEndpoint, outEndpoint;

        /// <summary>
        /// Made anew by each non-system SetupDevice run and closed before that run returns.
        /// </summary>
        private IUsbCommunication usbCommunication;

        #endregion

        #region Properties

        public string ManufactureName => UsbDevice.ManufacturerName;

        public string ProductName => UsbDevice.ProductName;

        public string Uuid { get; private set; }

        public string Path => System.IO.Path.Combine("/mnt/media_rw/", Uuid);

        public UsbDevice UsbDevice { get; }

        public UsbInterface UsbInterface { get; }

        public bool IsInited { get; private set; }

        public long Capacity
        {
            get
            {
                // Если capacity <= 0, значит её значение не было получено
                if (capacity <= 0)
                {
                    // Fills all three figures together so they agree; a failure stores -1, so the
                    // next read retries.
                    var capacityCalcResult = UsbMassStorageDeviceSpace.SpaceCalc(Path);
                    if (capacityCalcResult.IsError)
                    {
                        capacity = -1;
                        return capacity;
                    }

                    var capacityData = capacityCalcResult.Data;

                    capacity = capacityData.Capacity;
                    FreeSpace = capacityData.FreeSpace;
                    OccupiedSpace = capacityData.OccupiedSpace;

                    return capacity;
                }

                return capacity;
            }
            private set
            {
                capacity = value;
            }
        }
        public long OccupiedSpace { get; private set; }

        public long FreeSpace { get; private set; }

        #endregion

        #region Constructors

        #region Public methods

        public async Task<Result<bool>> Init(string uuid, int startDelay, int delay, bool isSystem = true)
        {
            var result = new Result<bool>(false);

            // Reset first so a denied or failed Init leaves the device marked as not inited.
            IsInited = false;
            if (HasPermission())
            {
                var initAttempts = 1;
                // Делаем задержку для стабилизации связи
                if (startDelay > 0)
                    await Task.Delay(startDelay);

                // Up to four calls: the first waits delay, retries wait 2000+delay, 3000+delay and
                // 4000+delay, because ++initAttempts runs before the multiplication and the loop
                // stops once the counter reaches 4.
                result = await SetupDevice(uuid, delay, isSystem);

                // Некоторые прошивки требуют несколько попыток для корректного получения usb-устройства
                while (result.IsError && initAttempts <= 3)
                    result = await SetupDevice(uuid, delay: ++initAttempts * 1000 + delay, isSystem: isSystem);

                IsInited = result.Data;
            }
 
            return result;
        }
        #endregion

        #endregion

        #region Methods

        #region Public methods

        public void Close()
        {
            usbCommunication?.Close();
        }

        public bool HasPermission()
        {
            return usbManager.HasPermission(UsbDevice);
        }
        #endregion
        #endregion

        public UsbMassStorageDevice(UsbManager manager, UsbDevice device,
            UsbInterface usbInterface, UsbEndpoint outEndpoint, UsbEndpoint inEndpoint)
        {
            this.usbManager = manager;

            this.UsbDevice = device;
            this.UsbInterface = usbInterface;
            this.outEndpoint = outEndpoint;
            this.inEndpoint = inEndpoint;
        }

        public override string ToString()
        {
            return $"Uuid = {Uuid}; ManufactureName = {ManufactureName}; ProductName = {ProductName}";
        }

        #region Private methods

        private async Task<Result<bool>> SetupDevice(string uuid, int delay, bool isSystem)
        {
            // Without a uuid there is no mount path, so setup fails before Uuid changes.
            if (string.IsNullOrEmpty(uuid))
                return new Result<bool>(false);

            Uuid = uuid;
            if (isSystem)
            {
                await Task.Delay(delay);
                // Расчет места на диске
                return ReSpaceCalc();
            }

            try
            {
                usbCommunication = new UsbCommunication(usbManager, UsbDevice, UsbInterface, outEndpoint, inEndpoint);

                // Init is false when the device cannot be opened or its interface claimed; the
                // finally block still runs.
                if (!usbCommunication.Init())
                    return new Result<bool>(false);

                // GET MAX LUN answers with one byte, the highest LUN index, and the loop below is
                // inclusive: a reply of 1 scans LUNs 0 and 1.
                var buffer = new byte[1];

                // Входящий запрос класса к интерфейсу (bmRequestType = 0xA1)
                var requestType = UsbAddressing.In | (UsbAddressing)0x21;

                // 0xFE - запрос GET MAX LUN
                var controlBytes = usbCommunication.ControlTransfer(requestType, 0xFE, 0, UsbInterface.Id, buffer, 1);

                if (controlBytes <= 0)
                {
                    return new Result<bool>(false);
                }

                var entries = new System.Collections.Generic.List<IPartition>();
                var maxLun = controlBytes <= 0 ? 10 : buffer[0];

                // android: maxLun переменная правильная, 
                // может вернуть http://www.usb.org/developers/defined_class/#BABTACJD для получения максимального lun
                // usb устройство может вернуть 00, если 1 блок, а если несколько, то список чисел

                for (var currentLun = 0; currentLun <= maxLun; currentLun++)
                {
                    var blockDevice = new ScsiBlockDeviceNio(usbCommunication, (sbyte)currentLun);
                    try
                    {
                        blockDevice.Init();

                        var readTable = PartitionTableFactory.CreatePartitionTable(blockDevice);
                        // An invalid table on any LUN ends setup with false, even when earlier
                        // LUNs gave partitions.
                        if (!readTable.IsValid)
                        {
                            return new Result<bool>(false);
                        }

                        foreach (var entry in readTable.PartitionTableEntries)
                        {
                            if (entry != null)
                            {
                                var partition = Partition.Partition.CreatePartition(entry, blockDevice);
                                if (partition != null)
                                    entries.Add(partition);
                            }
                        }
                    }
                    catch (UnitNotReady unr)
                    {
                        // Rethrown only for a single-LUN device, leaving SetupDevice after finally
                        // closes the connection; with several LUNs the unit is skipped.
                        if (maxLun == 0)
                            throw unr;
                    }
                    catch (Java.Lang.Exception)
                    {
                        // Неготовые блоки пропускаются
                    }
                }

                if (!entries.Any())
                {
                    // CloseUsbConnection nulls its connection, so the second Close in finally does
                    // nothing.
                    usbCommunication.Close();

                    // необходима задержка ~4 с для окончательного размонтирования
                    await Task.Delay(4000 + delay);
                    // расчет места на диске
                    return ReSpaceCalc();
                }

                // Only the first partition is used; e.g. capacity 16000 and free 4000 give
                // occupied 12000.
                var fs = entries.First().FileSystem;
                Capacity = fs.Capacity;
                FreeSpace = fs.FreeSpace;
                OccupiedSpace = Capacity - FreeSpace;
            }
            finally
            {
                usbCommunication.Close();
            }

            return new Result<bool>(true);
        }

        internal Result<bool> ReSpaceCalc()
        {
            // Unlike the Capacity getter, always queries StatFs; on error the stored figures stay
            // as they were.
            var capacityCalcResult = UsbMassStorageDeviceSpace.SpaceCalc(Path);

            if (capacityCalcResult.IsError)
                return Result<IUsbMassStorageDeviceSpace>.ConvertErrorResult(capacityCalcResult);

            var capacityData = capacityCalcResult.Data;

            Capacity = capacityData.Capacity;
            FreeSpace = capacityData.FreeSpace;
            OccupiedSpace = capacityData.OccupiedSpace;

            return new Result<bool>(true);
        }
        #endregion
    }
}
