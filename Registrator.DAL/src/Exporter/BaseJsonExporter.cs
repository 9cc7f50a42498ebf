/*
 * Serializes exported channel data to JSON with Newtonsoft.Json and passes the result on as bytes
 * or as text. Export checks the input, then checks that the sink is open through IsClosed,
 * serializes, and hands the UTF-8 bytes to the abstract Write(byte[]) that a subclass supplies.
 * The Stream and StreamWriter overloads skip that sink and serialize straight into the caller's
 * writer. Every path that takes IExportData first runs Conversion, which groups the flat data into
 * one named section per channel configuration. Exceptions become a DALResult with JsonWriteError
 * instead of propagating.
 */
using Newtonsoft.Json;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace Registrator.DAL.Exporter
{
    public abstract class BaseJsonExporter : IJsonExporter
    {
        public const string FileExt = "json";

        /// <summary>
        /// Chooses Formatting.Indented over Formatting.None, but only for the two Export methods;
        /// the Stream and StreamWriter overloads use a default JsonSerializer and never read it.
        /// </summary>
        public bool Indented;

        public abstract bool IsClosed();

        public abstract Jalmenex.Base.Result<bool, DALError> Open(string path = null);

        public abstract Jalmenex.Base.Result<bool, DALError> Close();

        public abstract DALResult Write(byte[] bytes);

        public abstract DALResult Write(string path, IExportData data, IExportConf conf = null);

        public abstract DALResult Write(IChannelData data, string path);

        protected IRegistratorInfo RegistratorInfo { get; }

        public BaseJsonExporter(IRegistratorInfo registratorInfo, bool indented = false)
        {
            RegistratorInfo = registratorInfo;
            Indented = indented;
        }

        public string FileName { get; set; }

        /// <summary>
        /// Supplies the extension for the default name data.json that the writer overloads set.
        /// </summary>
        public string Type => FileExt;

        public DALResult Export(IExportData data, IExportConf conf = null)
        {
            try
            {
                // Null or invalid data is rejected before the open check, so bad input reports
                // JsonWriteIncorrectDataError even when the sink is closed.
                if (data == null || !data.IsValid)
                    return new DALResult(DALError.JsonWriteIncorrectDataError, "Данные на запись в файл не корректны");

                if (IsClosed())
                    return new DALResult(DALError.JsonIsClosed, "Файл не открыт");

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(Conversion(data),
                    Indented ? Formatting.Indented : Formatting.None);

                // Encoding.UTF8.GetBytes returns only the encoded characters, so these bytes carry
                // no byte-order mark.
                var bytes = Encoding.UTF8.GetBytes(json);
                return Write(bytes);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }

        public DALResult Export(IChannelData data)
        {
            try
            {
                if (data == null)
                    return new DALResult(DALError.JsonWriteIncorrectDataError, "Данные на запись в файл не корректны");

                if (IsClosed())
                    return new DALResult(DALError.JsonIsClosed, "Файл не открыт");

                // Unlike the IExportData overload, the channel data is serialized as it is,
                // without Conversion.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(data, Indented ? Formatting.Indented : Formatting.None);
                var bytes = Encoding.UTF8.GetBytes(json);
                return Write(bytes);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }

        public virtual DALResult Write(Stream stream, IExportData data, IExportConf conf = null)
        {
            try
            {
                // A default name is set only when none was given, so a name the caller already
                // chose is kept.
                if (string.IsNullOrEmpty(FileName))
                    FileName = string.Format("data.{0}", Type);

                var jsonData = Conversion(data);

                // The writer is flushed but not disposed, which leaves the caller's stream open.
                var writer = new StreamWriter(stream, Encoding.UTF8);
                new JsonSerializer().Serialize(writer, jsonData);
                writer.Flush();

                // The count is the whole length of the underlying stream after flushing, so it
                // also includes any bytes the stream already held.
                return new DALResult((int)writer.BaseStream.Length);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }

        public virtual DALResult Write(StreamWriter sw, IExportData data, IExportConf conf)
        {
            try
            {
                if (string.IsNullOrEmpty(FileName))
                    FileName = string.Format("data.{0}", Type);

                var jsonData = Conversion(data);
                new JsonSerializer().Serialize(sw, jsonData);
                sw.Flush();
                // As in the Stream overload, the count is the full length of the writer's base
                // stream, not only the bytes written here.
                return new DALResult((int)sw.BaseStream.Length);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }

        /// <summary>
        /// For each configuration in ChannelConf it makes a section named after the configuration,
        /// holding the entries of data.Data with the same Id. For example, configurations 1 "A" and
        /// 2 "B" with data ids 1, 2, 1 give A two entries and B one. A configuration with no
        /// matching entries gets an empty list, and entries whose Id matches no configuration are
        /// dropped. The filter is a lazy Where, so it runs only when the serializer enumerates it.
        /// </summary>
        internal protected JsonChannelData Conversion(IExportData data)
        {
            List<SheetChannel> channels = new List<SheetChannel>();
            foreach (var conf in data.ChannelConf)
            {
                SheetChannel item = new SheetChannel()
                {
                    channelName = conf.Name,
                    channelData = data.Data.Where(it => it.Id == conf.Id)
                };

                channels.Add(item);
            }

            return new JsonChannelData()
            {
                channelData = channels,
                confData = data.ChannelConf
            };
        }

        /// <summary>
        /// These internal fields are serialized only because they carry JsonProperty, which also
        /// sets their JSON keys to name and data.
        /// </summary>
        internal protected class SheetChannel
        {
            [JsonProperty("name")]
            internal string channelName;
            [JsonProperty("data")]
            internal IEnumerable<IChannelData> channelData;
        }

        /// <summary>
        /// Top-level JSON object: channels holds the configurations and channels_data holds the
        /// per-channel sections built by Conversion.
        /// </summary>
        internal protected class JsonChannelData
        {
            [JsonProperty("channels")]
            internal IEnumerable<IChannelConfData> confData;
            [JsonProperty("channels_data")]
            internal IEnumerable<SheetChannel> channelData;
        }
    }
}
