/*
 * Collects per-channel history for a time range, made of measurements plus alarm and warning
 * configuration. Days older than the local window set by DataTimeConf.DAYS are imported one at a
 * time through the USB facade. Each imported day gets its own progress reporter, and these are
 * merged into the caller's progress. The local data database is then read for each requested
 * channel over the whole range, and the results are merged into the same dictionary. The
 * single-channel and all-channel GetData overloads delegate to the list overload.
 */
using Newtonsoft.Json;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.Core.Models;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.Core.Managment
{
	public class HistoryManager : IHistoryManager
	{
		private IChannelDbManager _channelDbManager;
		private IDataConfDbManager _channelConfDbManager;
		private IDataDbManager _dataManager;
		private IUsbFacade _usbFacade;
		/// <summary>
		/// Supplies the current channel numbers. Only channels in this list get database data and
		/// configuration, while USB-imported channels are filtered by the requested list instead.
		/// </summary>
		Func<IReadOnlyList<byte>> GetChannelNumbers;

		public HistoryManager(IChannelDbManager channelDbManager,
			IDataConfDbManager dataConfDbManager,
			IDataDbManager dataDbManager,
			IUsbFacade usbFacade, Func<IReadOnlyList<byte>> getChannelNumbersFunc)
		{
			_channelDbManager = channelDbManager;
			_channelConfDbManager = dataConfDbManager;
			_dataManager = dataDbManager;
			_usbFacade = usbFacade;
			GetChannelNumbers = getChannelNumbersFunc;
		}

		public async Task<ArchiveDataResult<HistoryData>> GetData(IProgress<int> progress, byte channelNumber,
			DateTime startTime, DateTime endTime, CancellationToken token)
		{
			var res = await GetData(progress, new byte[] { channelNumber }, startTime, endTime, token);
			if (res.IsError)
			{
				return new ArchiveDataResult<HistoryData>(res.ErrorCode, res.Message);
			}

			// An empty result still yields a HistoryData with non-null, empty lists.
			if (!res.Data.Any())
			{
				return new ArchiveDataResult<HistoryData>(new HistoryData() { Data = new List<ChannelData>(), Config = new List<ConfigData>() });
			}

			// Keys can only come from the one requested channel, so the first entry is that
			// channel.
			return new ArchiveDataResult<HistoryData>(res.Data.First().Value);
		}

		public async Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress,
			IReadOnlyList<byte> channelsNumbers, DateTime startTime, DateTime endTime, CancellationToken token)
		{
			if (_dataManager.IsClosed())
			{
			    _dataManager.Open();
			}

			// Shared by the USB phase and the database phase, so one channel's entries accumulate
			// from both sources.
			var dict = new Dictionary<byte, HistoryData>();
			return await Task.Run(async () =>
			{
				var numbers = GetChannelNumbers.Invoke();
				// Example with DAYS = 7 on the 10th: the cutoff is the 4th. A range from the 2nd
				// to the 8th has its lastDay clamped to the 3rd, so dayCount is 2 and the 2nd and
				// 3rd are imported.
				if (startTime.Date < DateTime.Now.Date.AddDays(-DataTimeConf.DAYS + 1))
				{
					var lastDay = endTime;
					if (lastDay >= DateTime.Now.Date.AddDays(-DataTimeConf.DAYS + 1))
					{
						lastDay = DateTime.Now.Date.AddDays(-DataTimeConf.DAYS);
					}


					var sw = new Stopwatch();
					sw.Start();
					var dayCount = (lastDay.Date - startTime.Date).Days + 1;

					// Only days the device reports as present get a reporter, so absent days are
					// skipped and do not weigh in the combined percentage.
					var res = _usbFacade.DataFromUsb();
					Dictionary<DateTime, Progress<int>> progresses = new Dictionary<DateTime, Progress<int>>();
					if (!res.IsError)
					{
						var days = res.Data;
						for (int i = 0; i < dayCount; i++)
						{
							var day = startTime.AddDays(i);
							if (days.Any(x => x.Date == day.Date))
							{
								progresses.Add(day, new Progress<int>());
							}
						}

						var pr = new CombinedProgress((i) =>
						{
							progress.Report(i);
						}, progresses.Select(x => x.Value).ToArray());

						foreach (var item in progresses)
						{
							try
							{
								// Cancelling returns a Cancel result, and any data already
								// collected is dropped.
								if (token.IsCancellationRequested)
								{
									return new ArchiveDataResult<Dictionary<byte, HistoryData>>(DALError.Cancel, string.Empty);
								}

								var day = item.Key;
								var progresu = item.Value;
								// Imports a single day, with count 1, for the requested channels,
								// reporting through that day's own reporter.
								var result = await _usbFacade.ImportDataFromFile(progresu, day, 1, channelsNumbers.Select(x => (int)x).ToArray(), token);
								if (!result.IsError)
								{

									foreach (var it in result.Data)
									{
										var key = it.Key;
										if (channelsNumbers.Contains(key))
										{
											// The first day found for a channel is stored as
											// returned. Later days pass through PrepareData before
											// being appended.
											if (dict.ContainsKey(key))
											{
												dict[key].Data.AddRange(PrepareData(it.Value.Data));
												dict[key].Config.AddRange(it.Value.Config);
											}
											else
											{
												dict.Add(key, it.Value);
											}
										}
									}
								}
								else
								{
									// A failed import is sent to App Center crash tracking as
									// serialized JSON, and the loop moves on to the next day
									// unless cancellation caused the failure.
									if (token.IsCancellationRequested)
									{
										return new ArchiveDataResult<Dictionary<byte, HistoryData>>(DALError.Cancel, string.Empty);
									}

									var json = JsonConvert.SerializeObject(result);
									Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception($"error get Data: {json}"));
								}
							}
							catch (Exception)
							{
							}
						}
						sw.Stop();
						System.Diagnostics.Debug.Print(sw.Elapsed.TotalSeconds.ToString());
					}
				}

				var res2 = _channelDbManager.GetAllByMarked(false);
				if (res2.IsError)
				{
					return new ArchiveDataResult<Dictionary<byte, HistoryData>>(DALError.DbReadError, "error get all channels");
				}

				foreach (var channelNumber in channelsNumbers)
				{
					if (token.IsCancellationRequested)
					{
						return new ArchiveDataResult<Dictionary<byte, HistoryData>>(DALError.Cancel, string.Empty);
					}

					// Reads the full start to end range by ticks, independent of which days came
					// from USB.
					var res = _dataManager.GetAll(channelNumber, startTime.Ticks, endTime.Ticks);

					// A database error ends the loop early and is reported as an error.
					if (res.IsError)
					{

						return new ArchiveDataResult<Dictionary<byte, HistoryData>>(DALError.DbReadError, "error get data");
					}

					// Channels missing from either the current number list or the fetched channel
					// records are skipped without error.
					if (numbers.Contains(channelNumber))
					{
						var channel = res2.Data.FirstOrDefault(x => x.Number == channelNumber);
						if (channel == null)
						{
							continue;
						}

						var config = await GetAlarmWarningData(channel, startTime, endTime);
						List<ChannelData> chanData = new List<ChannelData>();
						foreach (var data in res.Data)
						{
							chanData.Add(new ChannelData(data));
						}

						// Database records are appended after any USB records for the same
						// channel.
						if (dict.ContainsKey(channelNumber))
						{
							dict[channelNumber].Data.AddRange(chanData);
							dict[channelNumber].Config.AddRange(config);
						}
						else
						{
							dict.Add(channelNumber, new HistoryData() { Data = chanData, Config = config });
						}
					}
				}

				return new ArchiveDataResult<Dictionary<byte, HistoryData>>(dict);
			});
		}



		public Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress,
			DateTime startTime, DateTime endTime, CancellationToken token)
		{

            var numbers = GetChannelNumbers.Invoke();
			return GetData(progress, numbers, startTime, endTime, token);
		}

		public void FilterList(int maxCount, List<ChannelData> data)
		{

		}


		/// <summary>
		/// Builds configuration points for a range. It loads the channel's stored configuration
		/// changes from the last two years and appends the channel's current levels stamped at
		/// endTime. The list is then turned into steps, and the points inside the range are kept
		/// together with the nearest point on each side, sorted by time. A null channel or a
		/// database error yields an empty list.
		/// </summary>
		public async Task<List<ConfigData>> GetAlarmWarningData(IChannelConfData actualChannelData, DateTime startTime, DateTime endTime)
		{

			if (_channelConfDbManager.IsClosed())
			{
			    _channelConfDbManager.Open();
			}

			if (actualChannelData == null)
			{
				return new List<ConfigData>();
			}


			return await Task.Run(() =>
			{
				var res = _channelConfDbManager.GetAll(actualChannelData.Number, DateTime.Now.AddYears(-2).Ticks, DateTime.Now.Ticks);
				if (res.IsError)
				{
					return new List<ConfigData>();
				}

				List<ConfigData> channelActualsData = new List<ConfigData>();
				var lst = res.Data.ToList();
				// Closing point: the settings in effect now end the series at endTime.
				lst.Add(new ChannelDataConfData((byte)actualChannelData.Number, endTime.Ticks,
					actualChannelData.AlarmMinLevel,
					actualChannelData.AlarmMaxLevel,
					actualChannelData.WarningMinLevel,
					actualChannelData.WarningMaxLevel,
					actualChannelData.EnableAlarmWarning));
				var lstDiscret = MakeDiscrete(lst);
				foreach (var chanData in lstDiscret)
				{
					channelActualsData.Add(new ConfigData(chanData));
				}

				var countData = channelActualsData.Count(x => x.DateTime >= startTime && x.DateTime <= endTime);
				var list2 = channelActualsData.Where(x => x.DateTime >= startTime && x.DateTime <= endTime).ToList();

				// The latest point at or before startTime gives the levels already in force when
				// the range opens. The first point at or after endTime bounds the other side.
				var last = channelActualsData.LastOrDefault(x => x.DateTime <= startTime);
				var first = channelActualsData.FirstOrDefault(x => x.DateTime >= endTime);
				if (last != null)
				{
					list2.Add(last);
				}
				if (first != null)
				{
					list2.Add(first);
				}

				return list2.OrderBy(x => x.DateTime).ToList();
			});

		}

		/// <summary>
		/// For each consecutive pair, inserts a copy of the earlier entry's levels stamped with the
		/// later entry's time, so a chart draws a step instead of a slope. Example: A at t1 and B
		/// at t2 become A at t1, A's levels at t2, then B at t2. Inner entries appear twice because
		/// they open the following pair. Fewer than two entries are returned unchanged.
		/// </summary>
		private IEnumerable<IChannelDataConfData> MakeDiscrete(IEnumerable<IChannelDataConfData> data)
		{
			List<IChannelDataConfData> list = new List<IChannelDataConfData>();
			if (data.Count() < 2)
			{
				return data;
			}

			for (int i = 1; i < data.Count(); i++)
			{
				var item = data.ElementAt(i - 1);
				list.Add(item);
				list.Add(new ChannelDataConfData()
				{
					AlarmMaxLevel = item.AlarmMaxLevel,
					AlarmMinLevel = item.AlarmMinLevel,
					WarningMaxLevel = item.WarningMaxLevel,
					WarningMinLevel = item.WarningMinLevel,
					ChannelId = item.ChannelId,
					DateTime = data.ElementAt(i).DateTime,
					EnableAlarmWarning = item.EnableAlarmWarning
				});

				list.Add(data.ElementAt(i));
			}

			return list;
		}

		/// <summary>
		/// Mutates the given list in place. It adds a point with value 0 and code 200 at the first
		/// timestamp and at the last timestamp, and returns the same list. An empty list is left as
		/// is.
		/// </summary>
		private List<ChannelData> PrepareData(List<ChannelData> data)
		{
			if (data.Any())
			{
				data.Insert(0,
					new ChannelData(data.First().DateTime, 0, (short)200));

				data.Add(new ChannelData(data.Last().DateTime, 0, (short)200));
			}
			return data;
		}


		/// <summary>
		/// Ignores entries flagged IsError and returns max, min, overall average and recent
		/// average, each rounded to precision. With no valid entries, all four are the shared error
		/// result with code -1.
		/// </summary>
		public async Task<(Result<double>, Result<double>, Result<double>, Result<double>)>
			CalculateMinMax(IReadOnlyList<ChannelData> data, int precision)
		{
			Result<double> errRes = new Result<double>(-1, "Не удалось просчитать значения");
			return await Task.Run(() =>
			{
				var normalData = data.Where(x => !x.IsError);
				if (normalData.Any())
				{
					var max = normalData.Max(x => x.Value);
					var min = normalData.Min(x => x.Value);
					var lastTime = normalData.LastOrDefault()?.DateTime ?? DateTime.Now;
					var average = normalData.Average(x => x.Value);
					Result<double> resMax = new Result<double>(Math.Round(max, precision));
					Result<double> resMin = new Result<double>(Math.Round(min, precision));
					Result<double> resAvg = new Result<double>(Math.Round(average, precision));
					// The hour ends at the last valid entry's time, not at the current time.
					// Example: a last point at 14:30 averages the points from 13:30 on.
					var hourSum = normalData.Where(x => x.DateTime >= lastTime.AddHours(-1));
					if (hourSum.Any())
					{
						var hourAvg = hourSum.Average(x => x.Value);
						return (resMax, resMin, resAvg, new Result<double>(Math.Round(hourAvg, precision)));
					}
					else
					{
						return (resMax, resMin, resAvg, errRes);
					}
				}
				else
				{
					return (errRes, errRes, errRes, errRes);
				}
			});
		}
	}
}
