/*
 * Decodes the third binary layout, which puts one extra leading byte before the second layout and
 * reuses its channel decoding. A nonzero leading byte is followed by a channel count and channel
 * blocks read as in the second layout. A zero leading byte means a single channel block follows
 * with no count.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Registrator.DAL.Importer
{
    internal class DataBinaryImporterVersion3 :
        DataBinaryImporterVersion2,
        IDataBinaryVersionImporter
    {
        public override Result<IImportData, DALError> Read(
            IDataImporterProgressor progress,
            BinaryReader binaryReader,
            CancellationToken token)
        {
            // There is no try block here; when called from DataBinaryImporter, a stream that ends
            // early throws into its catch and comes back as BinaryCsvReadError.
            List<IChannelData> datas = new List<IChannelData>();
            List<IChannelDataConfData> datasConf = new List<IChannelDataConfData>();

            //В третьей версии, если пусто, то не сохраняем ни каких каналов и записываем 1 байт размер 0.
            //В других версиях записывается еще и размер каждого канала. 
            var id = binaryReader.ReadByte();

            // With a leading 0 the rest is read as one channel block indexed 0 for progress; a
            // record count of 0 in that block still gives an empty, successful result.
            if (id == 0)
            {
                return ReadChannel(
                    progress,
                    0,
                    binaryReader,
                    datas,
                    datasConf,
                    token);
            }

            // Only whether the leading byte is zero matters; its value is not used further.
            byte channels = binaryReader.ReadByte();
            if (channels == 0)
            {
                progress?.Report(1);
                return new Result<IImportData, DALError>(
                        new ImportData(
                            null,
                            datas,
                            datasConf));
            }

            for (int channelIndex = 0; channelIndex < channels; channelIndex++)
            {
                var res = ReadChannel(
                    progress,
                    channelIndex,
                    binaryReader,
                    datas,
                    datasConf,
                    token);

                if (res.IsError)
                    return res;
            }
            return new Result<IImportData, DALError>(
                    new ImportData(
                        null,
                        datas,
                        datasConf));
        }
    }
}
