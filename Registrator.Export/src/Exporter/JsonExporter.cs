/*
 * Serializes export data or channel data to JSON with Newtonsoft and writes the bytes to a Java
 * file stream. Open creates or truncates the file and stores the stream; Close releases it, and a
 * null stream is what IsClosed reports as closed. The validated-data Write opens its own file from
 * the path, while the channel-data Write expects the stream to be open already, for example
 * through the path constructor. Both serialize into a memory buffer first, write it in one call
 * and then close the stream.
 */
using Java.IO;
using Newtonsoft.Json;
using Jalmenex.Base.Extensions;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Jalmenex.Base;
using System;
using System.IO;

namespace Registrator.Export.Exporter
{
    public class JsonExporter : BaseJsonExporter
    {
        /// <summary>
        /// Null whenever no file is open; Open sets it and Close clears it.
        /// </summary>
        FileOutputStream fileOutputStream;

        public JsonExporter(IRegistratorInfo registratorInfo, bool indented = false) : base(registratorInfo, indented)
        { }

        public JsonExporter(IRegistratorInfo registratorInfo, string path, bool indented = false) : base(registratorInfo, indented)
        {
            Open(path);
        }

        public override bool IsClosed()
        {
            return fileOutputStream == null;
        }

        public override Result<bool, DALError> Open(string path = null)
        {
            try
            {
                // A path without an extension gets the base Type added, so "report" becomes
                // "report.<Type>", while "report.txt" is kept as given.
                FileName = Path.HasExtension(path) ? path : $"{path}.{Type}";
                // The false append flag truncates any existing file instead of appending to it.
                fileOutputStream = new FileOutputStream(new global::Java.IO.File(FileName), false);
                return new Result<bool, DALError>(true);
            }
            catch (Java.Lang.Exception ioEx)
            {
                // Only Java exceptions are turned into a JsonOpenError result here; other
                // exceptions reach the caller.
                return new Result<bool, DALError>(DALError.JsonOpenError, ioEx.Message);
            }
        }

        public override Result<bool, DALError> Close()
        {
            // Calling Close again is harmless, because a null stream is skipped.
            if (fileOutputStream != null)
            {
                fileOutputStream.Close();
                fileOutputStream = null;
            }
            return new Result<bool, DALError>(true);
        }

        public override DALResult Write(byte[] bytes)
        {
            // Needs a stream that is already open and leaves it open, so the caller must call
            // Close afterwards.
            fileOutputStream.Write(bytes, 0, bytes.Length);
            return new DALResult(bytes.Length);
        }

        public override DALResult Write(string path, IExportData data, IExportConf conf = null)
        {
            try
            {
                // Checked before Open, so invalid data never creates or truncates a file.
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.JsonWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }

                Result<bool, DALError> result = Open(path);
                if (result.IsError)
                {
                    return DALResult.ConvertErrorResult(result);
                }

                using (var sw = new MemoryStream())
                {
                    using (var srd = new StreamWriter(sw))
                    {
                        var jsonData = Conversion(data);

                        JsonSerializer serializer = new JsonSerializer
                        {
                            Formatting = Indented ? Formatting.Indented : Formatting.None
                        };
                        serializer.Serialize(srd, jsonData);
                        // Without this flush the writer's buffered characters would not reach the
                        // memory stream, and the bytes read next could be incomplete.
                        srd.Flush();
                        var bytes = sw.ReadBytes();
                        fileOutputStream.Write(bytes, 0, bytes.Length);

                        // The file is closed after every write, so a further write needs a new
                        // Open.
                        Close();
                        return new DALResult(bytes.Length);
                    }
                }
            }
            catch (Java.Lang.Exception ioEx)
            {
                return new DALResult(DALError.JsonWriteError, ioEx.Message);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Writes to the stream opened earlier and does not open one itself.
        /// </summary>
        public override DALResult Write(IChannelData data, string path)
        {
            try
            {
                using (var sw = new MemoryStream())
                {
                    using (var srd = new StreamWriter(sw))
                    {
                        JsonSerializer serializer = new JsonSerializer
                        {
                            Formatting = Indented ? Formatting.Indented : Formatting.None
                        };
                        serializer.Serialize(srd, data);
                        srd.Flush();
                        var bytes = sw.ReadBytes();
                        fileOutputStream.Write(bytes, 0, bytes.Length);

                        Close();
                        return new DALResult(bytes.Length);
                    }
                }
            }
            catch (Java.Lang.Exception ioEx)
            {
                return new DALResult(DALError.JsonWriteError, ioEx.Message);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.JsonWriteError, ex.Message);
            }
        }
    }
}
