/*
 * Synchronizes registrator data into a folder on a connected USB mass-storage device and reads
 * data and config files back from it. Most public members first check UsbMSDeviceData and return
 * PathDefineError when no device is set. They then build the target folder with GetFullOutPath
 * from the device path and DirName and pass the work to base-class methods, mostly on the thread
 * pool. The timer path runs the data sync of sdDataSyncManager first and copies files only when
 * that sync reports something. Progress and results of timer runs go to the listener given to the
 * constructor.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.Base;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Importer;
using Registrator.DAL.Models;
using Registrator.DAL.Sync;
using UsbFlash.Android.Data;
using Xamarin.Essentials;


namespace Registrator.Export.Manager {

    /// <summary>
    /// Менеджер синхронизации устройства в папку в USB устройстве
    /// </summary>
    internal class UsbDeviceDataSyncManager : BaseUsbDeviceDataSyncManager, IUsbDeviceDataSyncManager, IBaseUsbDeviceDataSyncManager {

        /// <summary>
        /// The file-sync helper given to the base class takes its file type from conf once, here,
        /// so changing conf later does not change which file types it handles.
        /// </summary>
        public UsbDeviceDataSyncManager(ISdDataSyncListener listener,
                                        IRegistratorInfo registratorInfo,
                                        IChannelDbManager channelDbManager,
                                        IDataDbManager dataDbManager,
                                        IDataConfDbManager dataConfDbManager,
                                        IEventDataDbManager eventDataDbManager,
                                        string dirName,
                                        ISdDataSyncConf conf = null)
                                      : base(listener,
                                             registratorInfo,
                                             channelDbManager,
                                             dataDbManager,
                                             dataConfDbManager,
                                             eventDataDbManager,
                                             new FileDataSyncManagerEx(SyncPath.GetFileType(conf)),
                                             dirName,
                                             conf) { }

        /// <summary>
        /// Set from outside when a flash drive is attached; while it is null, every device
        /// operation below returns an error instead of touching storage.
        /// </summary>
        public IUsbMassStorageDeviceData UsbMSDeviceData { get; set; }

        /// <summary>
        /// Null whenever no device is attached, which the path checks below rely on.
        /// </summary>
        public override string Path => UsbMSDeviceData?.Path;

        public async Task<DALResult> Async(int delay = 0, long ticks = 0) {
            return await Async(Conf, delay, ticks);
        }

        public async Task<DALResult> Async(ISdDataSyncConf conf, int delay = 0, long ticks = 0) {
            // Checked before GetFullOutPath so that a missing device is reported as
            // PathDefineError rather than as a bad path.
            if (UsbMSDeviceData == null) {
                return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
            }
            return await base.Async(conf, GetFullOutPath(Path, DirName), delay, ticks);
        }

        public async Task<DALResult> FullAsync(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime) {
            // Unlike the other methods, a missing device surfaces here as SyncOutPathError,
            // because a null Path yields a null path.
            string path = Path == null ? null : GetFullOutPath(Path, DirName);
            if (string.IsNullOrEmpty(path)) {
                return new DALResult(DALError.SyncOutPathError, "Не корректный путь");
            }
            return await Task.Run(() => {
                DALResult _result = FullSync(conf, path, beginDateTime, endDateTime);
                // A result that reports a sync already in progress gets a new result with this
                // method's own message and the same error code.
                if (_result.ErrorCode == DALError.SyncIsRunning) {
                    return new DALResult(DALError.SyncIsRunning, "Синхронизация запущена");
                }
                return _result;
            });
        }

        #region GroupChannelManager

        /// <summary>
        /// Группа каналов в активном состоянии
        /// </summary>
        public IChannelGroups ChannelGroups { get => sdDataSyncManager.ChannelGroups; }

        /// <summary>
        /// Запуск синхронизации группы каналов в активном состоянии
        /// </summary>
        public void StartGroupChannel(IChannelGroups groups) {
            // Group-channel control goes straight to the shared sdDataSyncManager, so it acts on
            // the same object the timer sync uses.
            sdDataSyncManager.StartGroupChannel(groups);
        }

        /// <summary>
        /// Остановки синхронозации группы каналов в активном состоянии
        /// </summary>
        public void StopGroupChannel() {
            sdDataSyncManager.StopGroupChannel();
        }
        #endregion

        /// <summary>
        /// Получиение списка файлов с флеш-накопителя
        /// </summary>
        /// <returns>Результат</returns>
        public Result<System.Collections.Generic.IEnumerable<IDayInfo>, DALError> Get() {
            // Lists day entries from the device's output folder.
            if (UsbMSDeviceData == null) {
                return new Result<System.Collections.Generic.IEnumerable<IDayInfo>, DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
            }
            return Get(GetFullOutPath(Path, DirName));
        }

        /// <summary>
        /// Получения аэсинхронных данных из файла
        /// </summary>
        /// <param name="progress">Сообщает о процессе</param>
        /// <param name="date">За день</param>
        /// <param name="importDataConf">Конфигурация импорт</param>
        /// <returns>Результат</returns>
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, DateTime date, ImportDataConf importDataConf, CancellationToken token) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new Result<IImportDataEx, DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                // Data for a day is looked up in its yyyy-MM subfolder: for 5 March 2024 the
                // folder is <out path>/2024-03.
                string _dir = System.IO.Path.Combine(GetFullOutPath(Path, DirName), date.ToString("yyyy-MM"));
                if (importDataConf == null) {
                    // Without an import configuration the day's file is found through GetDayInfo;
                    // with one, the folder and date are passed through as they are.
                    return GetDataFromFile(progress, GetDayInfo(_dir, date), null, token);
                }
                else {
                    return GetDataFromFile(progress, _dir, date, importDataConf, token);
                }
            });
        }

        /// <summary>
        /// Получения аэсинхронных данных из файла
        /// </summary>
        /// <param name="progress">Сообщает о процессе</param>
        /// <param name="date">За день</param>
        /// <param name="importDataConf">Конфигурация импорт</param>
        /// <param name="channelNumber">Номер канала</param>
        /// <returns>Результат</returns>
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, DateTime date, ImportDataConf importDataConf, int channelNumber, CancellationToken token) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new Result<IImportDataEx, DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                string _dir = System.IO.Path.Combine(GetFullOutPath(Path, DirName), date.ToString("yyyy-MM"));
                if (importDataConf == null) {
                    // Same lookup as the overload above, limited to one channel number.
                    return GetDataFromFile(progress, GetDayInfo(_dir, date), null, channelNumber, token);
                }
                else {
                    return GetDataFromFile(progress, _dir, date, importDataConf, channelNumber, token);
                }
            });
        }

        /// <summary>
        /// Получения аэсинхронных данных из файла
        /// </summary>
        /// <param name="progress">Сообщает о процессе</param>
        /// <param name="date">За день</param>
        /// <param name="importDataConf">Конфигурация импорт</param>
        /// <param name="channelNumbers">Номера каналов для импорта</param>
        /// <returns>Результат</returns>
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, DateTime date, ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new Result<IImportDataEx, DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                string _dir = System.IO.Path.Combine(GetFullOutPath(Path, DirName), date.ToString("yyyy-MM"));
                if (importDataConf == null) {
                    // Same lookup, limited to the given channel numbers.
                    return GetDataFromFile(progress, GetDayInfo(_dir, date), null, channelNumbers, token);
                }
                else {
                    return GetDataFromFile(progress, _dir, date, importDataConf, channelNumbers, token);
                }
            });
        }

        public async Task<DALResult> SaveConfig(byte[] bytes, string fileName) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                // Config files sit directly in the output folder, not in a month subfolder, so
                // fileName alone decides which file is written.
                string _outPath = System.IO.Path.Combine(GetFullOutPath(Path, DirName), fileName);
                return new BinaryExporter().Write(_outPath, bytes);
            });
        }

        public async Task<DALResult> SaveConfig(Stream stream, string fileName) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                string _outPath = System.IO.Path.Combine(GetFullOutPath(Path, DirName), fileName);
                return new BinaryExporter().Write(_outPath, stream);
            });
        }

        public async Task<Result<byte[], DALError>> LoadConfig(string fileName) {
            return await Task.Run(() => {
                if (UsbMSDeviceData == null) {
                    return new Result<byte[], DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
                string _outPath = System.IO.Path.Combine(GetFullOutPath(Path, DirName), fileName);
                // Reads from the same place SaveConfig writes to, so a name saved there can be
                // loaded back with the same fileName.
                return new BinaryImporter().Read(_outPath);
            });
        }

        /// <summary>
        /// Проверяет все файлы за текущий день. Удаляет все что меньше minSize
        /// </summary>
        /// <returns>Количество удаленных файлов</returns>
        public DALResult CheckFiles(FileType fileType, long minSize) {
            // Always checks today's files; the overload below accepts any date.
            return CheckFiles(GetFullOutPath(Path, DirName), DateTime.Today, fileType, minSize);
        }

        public DALResult CheckFiles(FileType fileType, DateTime dateTime, long minSize) {
            return CheckFiles(GetFullOutPath(Path, DirName), dateTime, fileType, minSize);
        }

        internal async Task<DALResult> FullAsync(ISdDataSyncConf conf, int delay = 0, long ticks = 0) {
            if (UsbMSDeviceData == null) {
                return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
            }
            // The last argument true is passed to the base FullAsync along with the device output
            // folder.
            return await base.FullAsync(conf, GetFullOutPath(Path, DirName), delay, ticks, true);
        }

        internal async Task FullAsyncByTimer(int delay = 0, long ticks = 0) {
            await FullAsyncByTimer(Conf, delay, ticks);
        }

        internal async Task FullAsyncByTimer(ISdDataSyncConf conf, int delay = 0, long ticks = 0) {
            // With no device the listener gets the error at once, and OnStartByTimer is never
            // raised.
            if (UsbMSDeviceData == null) {
                listener?.OnResultByTimer(new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель"));
                return;
            }
            // The optional delay runs before the hop to the main thread, so the UI is not held
            // during the wait.
            if (delay > 0) {
                await Task.Delay(delay);
            }
            // Listener callbacks are raised on the main thread, while the sync itself runs on the
            // thread pool through Task.Run.
            MainThread.BeginInvokeOnMainThread(async () => {
                listener?.OnStartByTimer();
                // IsAsyncRunning stays true from the start callback until the result callback on
                // every path below.
                IsAsyncRunning = true;
                DALResult result = await Task.Run(() => {
                    // Data sync comes first; its Data value decides whether any files are copied
                    // afterwards.
                    return sdDataSyncManager.Sync(conf, ticks);
                });
                // Код активности или нет регистратора
                if (result.IsError || result.Data == 0) {
                    // A data result of 0 stops here, so FileSync is not called.
                    IsAsyncRunning = false;
                    listener?.OnResultByTimer(result);
                    return;
                }
                else if (result.ErrorCode == DALError.SyncIsRunning) {
                    // A sync already in progress is also reported without copying files.
                    IsAsyncRunning = false;
                    listener?.OnResultByTimer(result);
                    return;
                }
                // Копирование файлов
                result = FileSync(conf);
                // Cleared only after FileSync has finished, so observers see the copy as part of
                // the run.
                IsAsyncRunning = false;
                listener?.OnResultByTimer(result);
            });
        }

        private DALResult FileSync(ISdDataSyncConf conf) {
            // Checked again because the device may be removed between the start of the timer run
            // and the copy.
            if (string.IsNullOrEmpty(Path)) {
                return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
            }
            return FileSync(conf, Path, DirName);
        }
    }
}
