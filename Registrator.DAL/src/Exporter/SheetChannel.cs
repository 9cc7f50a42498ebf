/*
 * Builds public per-channel views of export data; the private constructor leaves Prepare as the
 * only way to create one, yielding one channel per configuration ordered by Number.
 */
using Registrator.DAL.Db.Models;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.DAL.Exporter
{
    public class SheetChannel : ISheetChannel
    {
        private SheetChannel()
        {

        }

        public IEnumerable<IChannelData> ChannelData { get; internal set; }
        public IChannelConfData ChannelConf { get; internal set; }
        public IEnumerator<IChannelDataConfData> DataConf { get; internal set; }

        /// <summary>
        /// True when both the configuration and the reading query are set; DataConf may be null.
        /// </summary>
        public bool IsValid()
        {
            return ChannelConf != null && 
                ChannelData != null;
        }

        public static List<ISheetChannel> Prepare(IExportData data)
        {
            var conf = data.ChannelConf.OrderBy(it => it.Number);
            List<ISheetChannel> channelData = new List<ISheetChannel>();
            foreach (var c in conf)
            {
                // Readings and data configurations are matched here by the channel Number, not its
                // Id; the queries are lazy, and DataConf is null when the export has no data
                // configuration.
                var channel = new SheetChannel()
                {
                    ChannelConf = c,
                    ChannelData = data.Data.Where(it => it.ChannelId == c.Number),
                    DataConf = data.DataConf?.Where(it => it.ChannelId == c.Number).GetEnumerator()
                };
                channelData.Add(channel);
            }
            return channelData;
        }
    }
}
