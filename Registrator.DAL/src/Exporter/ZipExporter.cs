/*
 * Writes ZIP archives to disk through three Export overloads. Each one validates the path, creates
 * the file (appending the base FileExt when the path has no extension), may set a password, adds
 * entries and returns a DALResult. That result holds either the finished file's length or a
 * ZipWriteError carrying the exception message. Every entry follows the same pattern: content is
 * written into a MemoryStream, a copy buffer is taken from GetBuffer, the stream is rewound, and
 * then PutNextEntry, StreamUtils.Copy and CloseEntry run in that order. Timings are stored in the
 * inherited ExportDuration, ZipAddEntryDuration and ZipCloseDuration properties.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml.Presentation;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;
using Jalmenex.Base.Extensions;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Registrator.DAL.Exporter
{
	public class ZipExporter : BaseZipExporter, IZipExporter
	{
		public ZipExporter(IRegistratorInfo registratorInfo, string rootDir = "") : base(registratorInfo, rootDir) { }
		/// <summary>
		/// The version given here is read at the binary step of the measurement export, where it
		/// chooses between one combined binary entry and one entry per channel.
		/// </summary>
		public ZipExporter(IRegistratorInfo registratorInfo, int version, string rootDir = "") : base(registratorInfo,version,rootDir) { }

		public DALResult Export(IDataCsvExporter dataExporter, IEventCsvExporter eventExporter,
			IExportData data, IExportEvent events, string password, string zipPath)
		{
			// The password is wrapped in a config whose inner conf is null, so the exporters below
			// receive null from conf?.Conf.
			return Export(dataExporter, eventExporter, data, events, new ZipExportConf<IExportConf>(null, password), zipPath);
		}

		public DALResult Export(IDataCsvExporter dataExporter, IEventCsvExporter eventExporter, 
			IExportData data, IExportEvent events, IZipExportConf<IExportConf> conf, string zipPath)
		{
			// This check runs before File.Create, so an empty path returns ZipError without
			// touching the disk.
			if (string.IsNullOrEmpty(zipPath))
				return new DALResult(DALError.ZipError, "Не корректное имя файла");

            // Reset here because each export step below adds its elapsed seconds to this property.
            ExportDuration = 0d;

			// For example, "out" becomes "out." plus FileExt, while "out.zip" or "a.b" is used
			// unchanged, because any extension counts.
			FileName = Path.HasExtension(zipPath) ? zipPath : $"{zipPath}.{FileExt}";

            // File.Create is outside the try, so a failure to create the file reaches the caller
            // as an exception. An early return inside the try still disposes both streams, which
            // leaves whatever entries were already written in the file.
            using (FileStream fs = File.Create(FileName))
			using (ZipOutputStream zipstream = new ZipOutputStream(fs))
			{
                try
				{
                    // The archive is encrypted only when a config is present and its password is
                    // non-empty.
                    if (conf != null && !string.IsNullOrEmpty(conf.Password))
					    zipstream.Password = conf.Password;

                    var datetimeStart = DateTime.Now;

                    // Called on the zip stream before any data entry is put.
                    AddInfoToMemory(zipstream);

					MemoryStream ms = new MemoryStream();
					using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
					{
                        var res = dataExporter.Write(sw, data, conf?.Conf);

                        if (res.IsError)
                            return res;

                        ExportDuration += (DateTime.Now - datetimeStart).TotalSeconds;

                        // The buffer is taken before rewinding, and the rewind is needed because
                        // writing left the position at the end, so a copy from there would move
                        // nothing.
                        byte[] buffer = GetBuffer(ms);

						ms.Seek(0, SeekOrigin.Begin);

						// The entry Size is set from the memory stream length before PutNextEntry,
						// so the header records it up front.
						ZipEntry entryOut = new ZipEntry($"data.{dataExporter.Type}")
						{
							DateTime = DateTime.Now,
							Size = ms.Length
						};

						zipstream.PutNextEntry(entryOut);
						StreamUtils.Copy(ms, zipstream, buffer);

						zipstream.CloseEntry();
					}

					// Per-group entries are added only when groups exist and at least one is
					// defined.
					if (data.ChannelGroups != null && data.ChannelGroups.Groups.Any())
					{
						// For a DataCsvExporter, the caller's OptMode is saved and OptBySize is
						// forced for the group entries. The saved mode is restored on a write
						// error and after the loop.
						var optMode = DataCsvExporter.OptimizeMode.None;

						if (dataExporter is DataCsvExporter)
						{
							optMode = (dataExporter as DataCsvExporter).OptMode;
							(dataExporter as DataCsvExporter).OptMode = DataCsvExporter.OptimizeMode.OptBySize;
						}

						for (int i = 0; i < data.ChannelGroups.Groups.Length; i++)
						{
							var group = data.ChannelGroups.Groups[i];

							// Each group gets only its channels: the channel config is matched by
							// Number, and the data and data config by ChannelId. For example,
							// ChannelNumbers {1, 3} keeps the rows of channels 1 and 3 only.
							var exportData = new ExportData(data.ChannelConf.Where(it => group.ChannelNumbers.Contains(it.Number)),
								data.Data.Where(it => group.ChannelNumbers.Contains(it.ChannelId)),
								data.DataConf.Where(it => group.ChannelNumbers.Contains(it.ChannelId)));

							MemoryStream ms2 = new MemoryStream();
							using (StreamWriter sw = new StreamWriter(ms2, Encoding.UTF8))
							{
								var res = dataExporter.Write(sw, exportData, conf?.Conf);

								if (res.IsError)
								{
									if (dataExporter is DataCsvExporter)
										(dataExporter as DataCsvExporter).OptMode = optMode;

									return res;
								}

                                ExportDuration += (DateTime.Now - datetimeStart).TotalSeconds;

                                byte[] buffer = GetBuffer(ms2);

								ms2.Seek(0, SeekOrigin.Begin);

								// Each entry is named after the group, for example a group
								// "Pressure" gives "Pressure." plus the exporter Type.
								ZipEntry entryOut = new ZipEntry($"{group.Name}.{dataExporter.Type}")
								{
									DateTime = DateTime.Now,
									Size = ms2.Length
								};

								zipstream.PutNextEntry(entryOut);
								StreamUtils.Copy(ms2, zipstream, buffer);

								zipstream.CloseEntry();								
							}
						}

						if (dataExporter is DataCsvExporter)
							(dataExporter as DataCsvExporter).OptMode = optMode;
					}
					#region event

					// The timer is restarted so the binary part is measured on its own.
					datetimeStart = DateTime.Now;

                    // At version 2 or below, all data goes into one binary entry from an exporter
                    // built with that version. Above 2, one entry is written for each item that
                    // SheetChannel.Prepare yields.
                    if (version <= 2)
                    {
                        DataBinaryExporter dbexporter = new DataBinaryExporter(version);
                        // The binary exporter writes raw bytes straight into the memory stream,
                        // with no StreamWriter.
                        ms = new MemoryStream();

                        var res = dbexporter.Write(ms, data, conf?.Conf);

                        if (res.IsError)
                            return res;

                        ExportDuration += (DateTime.Now - datetimeStart).TotalSeconds;

                        byte[] buffer = GetBuffer(ms);

                        ms.Seek(0, SeekOrigin.Begin);

                        ZipEntry entryOut = new ZipEntry($"data.{dbexporter.Type}")
                        {
                            DateTime = DateTime.Now,
                            Size = ms.Length
                        };

                        zipstream.PutNextEntry(entryOut);
                        StreamUtils.Copy(ms, zipstream, buffer);

                        zipstream.CloseEntry();
                    }
                    else
                    {
                        DataBinaryExporter dbexporter = new DataBinaryExporter();
                        
                        foreach (var chData in SheetChannel.Prepare(data))
                        {
                            ms = new MemoryStream();

                            var res = dbexporter.Write(ms, chData, conf?.Conf);

                            if (res.IsError)
                                return res;

                            ExportDuration += (DateTime.Now - datetimeStart).TotalSeconds;

                            byte[] buffer = GetBuffer(ms);

                            ms.Seek(0, SeekOrigin.Begin);

                            // Entries are named by channel number, so channels 1 and 4 give data_1
                            // and data_4 with the exporter's Type as extension.
                            ZipEntry entryOut = new ZipEntry($"data_{chData.ChannelConf.Number}.{dbexporter.Type}")
                            {
                                DateTime = DateTime.Now,
                                Size = ms.Length
                            };

                            zipstream.PutNextEntry(entryOut);
                            StreamUtils.Copy(ms, zipstream, buffer);

                            zipstream.CloseEntry();
                        }
                    }

                    // The event entry is always written last, after every data entry.
                    datetimeStart = DateTime.Now;
					ms = new MemoryStream();
					using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
					{
                        var res = eventExporter.Write(sw, events, conf?.Conf);

                        if (res.IsError)
                            return res;

                        ExportDuration += (DateTime.Now - datetimeStart).TotalSeconds;

                        byte[] buffer = GetBuffer(ms);
						ms.Seek(0, SeekOrigin.Begin);

						ZipEntry entryOut = new ZipEntry($"event.{eventExporter.Type}")
						{
							DateTime = DateTime.Now,
							Size = ms.Length
						};

						zipstream.PutNextEntry(entryOut);
						StreamUtils.Copy(ms, zipstream, buffer);

						zipstream.CloseEntry();
					}
					#endregion
				}
				catch(ObjectDisposedException ode)
				{
					// All three handlers return the same ZipWriteError with the exception's
					// message, so callers see only the message text to tell causes apart.
					return new DALResult(DALError.ZipWriteError, ode.Message);
				}
				catch (IOException ioe)
				{
                    return new DALResult(DALError.ZipWriteError, ioe.Message);
				}
				catch (Exception e)
				{
                    return new DALResult(DALError.ZipWriteError, e.Message);
				}				
			}

			// The length is read after both usings have disposed their streams, so it covers the
			// finished archive.
			return new DALResult((int)(new FileInfo(FileName).Length));
		}

        /// <summary>
        /// The given stream must support Seek and Length. Its whole content becomes the first
        /// entry, named from fileName or, when that is empty, from zipPath's name without
        /// extension. For example, "C:\out\report" with type "csv" gives "report.csv".
        /// </summary>
        public DALResult Export(Stream stream, IEnumerable<IFileData> fileData, string type, string password, string zipPath, string fileName = null)
        {
            if (string.IsNullOrEmpty(zipPath))
                return new DALResult(DALError.ZipError, "Не корректное имя файла");

            var name = Path.GetFileNameWithoutExtension(zipPath);

            FileName = Path.HasExtension(zipPath) ? zipPath : $"{zipPath}.{FileExt}";

            // st is reset at the end of the try, so ZipCloseDuration measures only disposing the
            // zip and file streams. On an exception the method returns before that measurement.
            var st = DateTime.Now;

            using (FileStream fs = File.Create(FileName))
            using (ZipOutputStream zipstream = new ZipOutputStream(fs))
            {
                try
                {
                    if (!string.IsNullOrEmpty(password))
                        zipstream.Password = password;

                    var st1 = DateTime.Now;
                    AddInfoToMemory(zipstream);

                    // Here ExportDuration is overwritten with the time spent in AddInfoToMemory
                    // alone, not accumulated.
                    ExportDuration = (DateTime.Now - st1).TotalSeconds;

                    st1 = DateTime.Now;

                    byte[] buffer = GetBuffer(stream);
                    // The caller's stream is rewound before copying and is left at its end
                    // afterwards.
                    stream.Seek(0, SeekOrigin.Begin);

                    ZipEntry entryOut = new ZipEntry($"{(string.IsNullOrEmpty(fileName) ? name : fileName)}.{type}")
                    {
                        DateTime = DateTime.Now,
                        Size = stream.Length
                    };

                    zipstream.PutNextEntry(entryOut);
                    StreamUtils.Copy(stream, zipstream, buffer);

                    zipstream.CloseEntry();

                    // A null or empty list skips the extra entries, so only the main entry is
                    // written.
                    if (fileData != null && fileData.Any())
                    {
                        foreach (var file in fileData)
                        {
                            MemoryStream ms = new MemoryStream();
                            // Each file's content is written as UTF-8 into a fresh memory stream,
                            // and file.Name is used as the entry name exactly as given.
                            ms.WriteUTF8(file.Content);

                            entryOut = new ZipEntry(file.Name)
                            {
                                DateTime = DateTime.Now,
                                Size = ms.Length
                            };

                            ms.Seek(0, SeekOrigin.Begin);
                            buffer = GetBuffer(ms);

                            zipstream.PutNextEntry(entryOut);
                            StreamUtils.Copy(ms, zipstream, buffer);

                            zipstream.CloseEntry();
                            // Each per-file memory stream is closed once its entry is finished.
                            ms.Close();
                        }
                    }

                    // ZipAddEntryDuration covers the main entry and all extra files.
                    ZipAddEntryDuration = (DateTime.Now - st1).TotalSeconds;

                    st = DateTime.Now;
                }
                catch (ObjectDisposedException ode)
                {
                    return new DALResult(DALError.ZipWriteError, ode.Message);
                }
                catch (IOException ioe)
                {
                    return new DALResult(DALError.ZipWriteError, ioe.Message);
                }
                catch (Exception e)
                {
                    return new DALResult(DALError.ZipWriteError, e.Message);
                }
            }

            ZipCloseDuration = (DateTime.Now - st).TotalSeconds;

            return new DALResult((int)(new FileInfo(FileName).Length));
        }

        /// <summary>
        /// Writes only the given text files, with no AddInfoToMemory call and no main entry.
        /// </summary>
        public DALResult Export(IEnumerable<IFileData> fileData, string password, string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath))
                return new DALResult(DALError.ZipError, "Не корректное имя файла");

            FileName = Path.HasExtension(zipPath) ? zipPath : $"{zipPath}.{FileExt}";

            var st = DateTime.Now;

            using (FileStream fs = File.Create(FileName))
            using (ZipOutputStream zipstream = new ZipOutputStream(fs))
            {
                try
                {
                    if (!string.IsNullOrEmpty(password))
                        zipstream.Password = password;
                    
                    var st1 = DateTime.Now;

                    // Nothing runs between the two timestamps, so ExportDuration is reset to about
                    // zero for this path.
                    ExportDuration = (DateTime.Now - st1).TotalSeconds;

                    st1 = DateTime.Now;

                    // With a null or empty list, the archive is still created and its length
                    // returned, but it has no entries.
                    if (fileData != null && fileData.Any())
                    {
                        foreach (var file in fileData)
                        {
                            MemoryStream ms = new MemoryStream();
                            ms.WriteUTF8(file.Content);

                            ZipEntry entryOut = new ZipEntry(file.Name)
                            {
                                DateTime = DateTime.Now,
                                Size = ms.Length
                            };

                            ms.Seek(0, SeekOrigin.Begin);
                            byte[] buffer = GetBuffer(ms);

                            zipstream.PutNextEntry(entryOut);
                            StreamUtils.Copy(ms, zipstream, buffer);

                            zipstream.CloseEntry();
                            ms.Close();
                        }
                    }

                    ZipAddEntryDuration = (DateTime.Now - st1).TotalSeconds;

                    st = DateTime.Now;
                }
                catch (ObjectDisposedException ode)
                {
                    return new DALResult(DALError.ZipWriteError, ode.Message);
                }
                catch (IOException ioe)
                {
                    return new DALResult(DALError.ZipWriteError, ioe.Message);
                }
                catch (Exception e)
                {
                    return new DALResult(DALError.ZipWriteError, e.Message);
                }
            }

            // Measures closing the archive, because st was reset after the last entry was written.
            ZipCloseDuration = (DateTime.Now - st).TotalSeconds;

            return new DALResult((int)(new FileInfo(FileName).Length));
        }
    }
}
