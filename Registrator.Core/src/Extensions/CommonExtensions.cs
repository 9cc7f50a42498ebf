/*
 * Estimates how many days of export files fit in a given number of free bytes, from the channel
 * count, the poll period and the export format.
 */
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.DAL.Exporter;
using System;

namespace Registrator.Core.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Расчитывает время записи с учетом кол-ва параметров
        /// </summary>
        public static int CalculateDays(this long space_bytes, IManagmentFacade managment, ISettingsFacade settings, IUsbFacade usbFacade)
        {
            var chCount = managment.GetChannelsCount();
            if (!chCount.IsError)
            {
                var count = chCount.Data;
                var type = settings.ExportFileFormat;
                var d = 24 * 60 * 60;
                // Samples per day: with a RequestPeriod of 10 s, 86400 / 10 gives 8640.
                var countDay = (int)Math.Round(d / (float)settings.RequestPeriod, 0);
                // The Excel size is computed before group channels are added, so only the CSV
                // estimate counts them.
                var excelSize = FileSizeCalc.GetExcel(count, countDay);
                if (settings.ExportChannelGroupsEnabled)
                {
                    count += usbFacade.GetGroupChannelCount() / 2; // уникальные группы с тэгами - является половиной дополнительных каналов
                }
                var csvSize = FileSizeCalc.GetCsv(count, countDay);

                // CSV format uses the CSV size alone; every other format is counted as CSV plus
                // Excel.
                int fileSizeMax = type switch
                {
                    ExportFileFormat.Csv => csvSize,
                    _ => csvSize + excelSize,
                };

                if (fileSizeMax == 0)
                {
                    return 9999;
                }

                // Whole days come from integer division, capped at 9999: 1,000,000 bytes at 50,000
                // bytes per day gives 20.
                var days = (int)(space_bytes / fileSizeMax);
                
                if (days > 9999)
                {
                    days = 9999;
                }

                return days;
            }

            // A failed channel-count query yields 0 days.
            return 0;
        }
    }
}
