/*
 * Writes export and channel data to JSON files, and raw bytes to a file stream. Open creates a
 * file and keeps its stream until Close releases it, and the byte Write depends on that open
 * stream. The two serializing Writes each create and dispose their own file, use indentation when
 * Indented is set, return the file length, and turn exceptions into error results.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Exporter
{
    public class TestJsonExporter : BaseJsonExporter
    {
        public TestJsonExporter(IRegistratorInfo registratorInfo, bool indented = false) : base(registratorInfo, indented)
        {
        }

        /// <summary>
        /// The result of Open is discarded here, so IsClosed is the way to tell whether the file
        /// was created.
        /// </summary>
        public TestJsonExporter(IRegistratorInfo registratorInfo, string path, bool indented = false) : base(registratorInfo, indented)
        {
            Open(path);
        }

        /// <summary>
        /// A null stream means no file is open; IsClosed and Close both rely on this.
        /// </summary>
        FileStream fileStream = null;
        public override bool IsClosed()
        {
            return fileStream == null;
        }

        public override Result<bool, DALError> Open(string path = null)
        {
            try
            {
                // A path without an extension gets the Type value appended after a dot.
                FileName = System.IO.Path.HasExtension(path) ? path : $"{path}.{Type}";
                fileStream = File.Create(FileName);
                return new Result<bool, DALError>(true);
            }
            catch (Exception e)
            {
                return new Result<bool, DALError>(DALError.JsonOpenError, e.Message);
            }
        }

        public override Result<bool, DALError> Close()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                // Clearing the field makes repeated Close calls harmless and makes IsClosed return
                // true.
                fileStream = null;
            }

            return new Result<bool, DALError>(true);
        }
        
        /// <summary>
        /// Needs a prior successful Open; returns 1 rather than the number of bytes written.
        /// </summary>
        public override DALResult Write(byte[] bytes)
        {
            fileStream.Write(bytes, 0, bytes.Length);
            return new DALResult(1);
        }
        
        public override DALResult Write(string path, IExportData data, IExportConf conf = null)
        {
            try
            {
                // Null or invalid data is rejected before any file is created.
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.JsonWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }

                // A path without an extension gets ".json", so "out" becomes "out.json" while
                // "out.txt" is kept.
                FileName = System.IO.Path.HasExtension(path) ? path : path + ".json";
                using (var file = File.CreateText(FileName))
                {
                    var data2 = Conversion(data);
                    var serializer = new JsonSerializer {Formatting = Indented ? Formatting.Indented : Formatting.None};
                    serializer.Serialize(file, data2);
                }

                // The length is read after the using block has disposed the writer, so all output
                // is flushed to disk.
                return new DALResult((int)new FileInfo(FileName).Length);
            }
            catch (Exception e)
            {
                return new DALResult(DALError.JsonWriteError, e.Message);
            }
        }

        public override DALResult Write(IChannelData data, string path)
        {
            try
            {
                // The path is used exactly as given, with no extension added.
                using (var file = File.CreateText(path))
                {
                    var serializer = new JsonSerializer {Formatting = Indented ? Formatting.Indented : Formatting.None};
                    serializer.Serialize(file, data);
                }

                return new DALResult((int)new FileInfo(path).Length);
            }
            catch (Exception e)
            {
                return new DALResult(DALError.JsonWriteError, e.Message);
            }
        }
    }
}
