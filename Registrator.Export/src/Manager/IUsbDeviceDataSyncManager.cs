using Registrator.DAL;
using Registrator.DAL.Importer;
using Registrator.DAL.Models;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UsbFlash.Android.Data;
using Jalmenex.Base;

namespace Registrator.Export.Manager
{
    /// <summary>
    /// Управление синхронизацией данных
    /// </summary>
    public interface IUsbDeviceDataSyncManager : IBaseUsbDeviceDataSyncManager
    {
        /// <summary>
        /// Состояние подключенного Usb
        /// </summary>
        IUsbMassStorageDeviceData UsbMSDeviceData { get; set; }

        /// <summary>
        /// Запустить синхронизацию
        /// </summary>
        Task<DALResult> Async(int delay = 0, long ticks = 0);

        /// <summary>
        /// Запустить синхронизацию c новыми параметрами
        /// </summary>
        Task<DALResult> Async(ISdDataSyncConf conf, int delay = 0, long ticks = 0);

        /// <summary>
        /// Полная синхронизация по диапазону дат
        /// </summary>
        /// <param name="beginDateTime"></param>
        /// <param name="endDateTime"></param>
        Task<DALResult> FullAsync(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime);

        /// <summary>
        /// Загружаемые по заданному правилу каналы
        /// </summary>
        IChannelGroups ChannelGroups { get; }

        /// <summary>
        /// Запуск формирования выгружаемых каналов
        /// </summary>
        /// <param name="groups"></param>
        void StartGroupChannel(IChannelGroups groups);

        /// <summary>
        /// Остановка формирования выгружаемых каналов
        /// </summary>
        void StopGroupChannel();

        /// <summary>
        /// Получение информации по данным из usb устройства
        /// </summary>
        /// <returns></returns>
        Result<IEnumerable<IDayInfo>, DALError> Get();

        /// <summary>
        /// Reads every channel of the stored day with the given date; the import configuration
        /// controls how the file is parsed.
        /// </summary>
        Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress,
            DateTime date,
            ImportDataConf importDataConf,
            CancellationToken token);

        /// <summary>
        /// Reads only the numbered channel of the stored day with the given date.
        /// </summary>
        Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress,
            DateTime date,
            ImportDataConf importDataConf,
            int channelNumber,
            CancellationToken token);

        /// <summary>
        /// Reads the listed channels of the stored day in one pass, which saves opening the same
        /// day file once per channel.
        /// </summary>
        Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress,
            DateTime date,
            ImportDataConf importDataConf,
            int[] channelNumbers,
            CancellationToken token);

        /// <summary>
        /// Сохранить конфигурационный файл
        /// </summary>
        /// <param name="bytes">Буфер с данными</param>
        /// <param name="fileName">Имя конфигурационного файла</param>
        /// <returns></returns>
        Task<DALResult> SaveConfig(byte[] bytes, string fileName);

        /// <summary>
        /// Сохранить конфигурационный файл
        /// </summary>
        /// <param name="stream">Поток данных</param>
        /// <param name="fileName">Имя конфигурационного файла</param>
        /// <returns></returns>
        Task<DALResult> SaveConfig(Stream stream, string fileName);

        /// <summary>
        /// Загрузить конфигурационный файл
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task<Result<byte[], DALError>> LoadConfig(string fileName);

        /// <summary>
        /// Проверка на наличие файлов соответствующих маске
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="minSize"></param>
        /// <returns></returns>
        DALResult CheckFiles(FileType fileType, long minSize);

        /// <summary>
        /// Проверка на наличие файлов соответствующих маске
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="minSize"></param>
        /// <returns></returns>
        DALResult CheckFiles(FileType fileType, DateTime dateTime, long minSize);

    }  
}
