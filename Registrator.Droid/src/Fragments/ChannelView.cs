/*
 * Shows one channel's measured values and its alarm and warning thresholds on an OxyPlot chart
 * inside an MvvmCross fragment. The view model raises NewChartDataInteraction requests through the
 * bound Interaction property, and OnInteractionRequested routes each one by ChartState: new and
 * archive requests rebuild the chart, live requests either append one point per series or replace
 * every series, and crop requests replace only the value line. After each rebuild, the visible
 * time and value range is written back to the view model's ChartData as scale bounds, as filter
 * bounds padded by scope_factor, and as a date-range label. Touch gestures can pause live updates,
 * report the newly visible range to the view model's filter, and decide whether the X or the Y
 * axis pans and zooms. A tap that hits a point arms the tracker, which shows a popup when the
 * touch ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using Registrator.Droid.Customs.Chart;
using Registrator.UI;
using Registrator.UI.Interactions;
using Registrator.UI.ViewModels;
using AlertDialog = Android.App.AlertDialog;
using DateTime = System.DateTime;
using Tracker = Registrator.Droid.Customs.Chart.Tracker;
using View = Android.Views.View;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.Models;
using Registrator.Core;
using MvvmCross.ViewModels;
using MvvmCross.Base;

namespace Registrator.Droid.Fragments
{

	/// <summary>
	/// Hosted in MainViewModel's content_frame; the false argument keeps the fragment off the back
	/// stack.
	/// </summary>
	[MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
	class ChannelView : MvxFragment<ChannelViewModel>, View.IOnClickListener
	{
		/// <summary>
		/// Tracker keys are the only way the update methods find a series again, so each key must
		/// stay unique within one chart.
		/// </summary>
		private const string stringTrackerValue = "value";
		private const string stringTrackerAlarmMax = "alarmMax";
		private const string stringTrackerAlarmMin = "alarmMin";
		private const string stringTrackerWarningMax = "warningMax";
		private const string stringTrackerWarningMin = "warningMin";
		/// <summary>
		/// Padding added on each side of the filter range, as a fraction of the visible span; a
		/// 10-minute window gets 3 minutes on each side.
		/// </summary>
		private const double scope_factor = 0.3;

		private PlotView _chart;
		private ImageView _resetScope;

		private IMvxInteraction<NewChartDataInteraction> _interaction;

		/// <summary>
		/// Tracker state: Model_TrackerChanged stores a hit and sets enableTracker, and
		/// Model_TouchCompleted uses the hit and clears the flag.
		/// </summary>
		private Tracker _tracker;
		private bool enableTracker;
		private TrackerHitResult _trackerHitResult;
		/// <summary>
		/// Replaced on every interaction request; CreateChart reads its settings for series
		/// visibility and the tracker reads its register precision.
		/// </summary>
		private Channel Channel { get; set; }
		public IMvxInteraction<NewChartDataInteraction> Interaction
		{
			get
			{
				return _interaction;
			}

			set
			{
				// Detaches the handler from the previous interaction so a rebinding does not
				// deliver every request twice.
				if (_interaction != null)
					_interaction.Requested -= OnInteractionRequested;

				_interaction = value;
				_interaction.Requested += OnInteractionRequested;
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// BindingInflate is used so the bindings declared in the layout are applied to the
			// inflated view.
			var view = this.BindingInflate(Resource.Layout.ViewChannelDetail, container, false);

			_resetScope = view.FindViewById<ImageView>(Resource.Id.resetScope);
			_resetScope.SetOnClickListener(this);

			_chart = view.FindViewById<PlotView>(Resource.Id.chart);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// One-way binding: when the view model's Interaction changes, the setter above
			// subscribes to its requests.
			var set = this.CreateBindingSet<ChannelView, ChannelViewModel>();

			set.Bind(this)
					.For(view => view.Interaction)
					.To(viewModel => viewModel.Interaction)
					.OneWay();

			set.Apply();

			// Placeholder model and time axis until the first NEW or ARCHIVE request replaces the
			// axes and series.
			_chart.Model = new PlotModel();

			// Midnight today minus WINDOW; with a one-day WINDOW this is midnight yesterday.
			var dt = DateTimeAxis.ToDouble(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(ViewModel.WINDOW.TotalDays * -1));
			var dt1 = DateTimeAxis.ToDouble(System.DateTime.Now);

			AddChartAxisX(dt,
										dt1,
										DateTimeAxis.ToDouble(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(ViewModel.WINDOW.TotalDays * -1)),
										DateTimeAxis.ToDouble(System.DateTime.Now));

			_chart.Model.TouchDelta += PlotModel_TouchDelta;
			_chart.Model.TouchCompleted += Model_TouchCompleted;
			_chart.Model.TrackerChanged += Model_TrackerChanged;
			_tracker = new Tracker(_chart.Model);
		}

		/// <summary>
		/// Only a non-null hit arms the tracker; the popup waits for the touch to finish, so a pan
		/// that ends off a point does not show it.
		/// </summary>
		private void Model_TrackerChanged(object sender, TrackerEventArgs e)
		{
			if (e.HitResult == null)
				return;

			_trackerHitResult = e.HitResult;

			enableTracker = true;
		}

		/// <summary>
		/// Shows the armed hit formatted by the channel's register precision and measure type, then
		/// disarms, so the next touch without a hit hides the popup.
		/// </summary>
		private void Model_TouchCompleted(object sender, OxyTouchEventArgs e)
		{
			if (enableTracker)
			{
				_tracker.ShowTracker(_trackerHitResult, Converters.ChannelConverter(Channel.Register.Precision, ViewModel.Model.MeasureType));
				enableTracker = false;
				return;
			}

			_tracker.HideTracker();
		}

		private void OnInteractionRequested(object sender, MvxValueEventArgs<NewChartDataInteraction> e)
		{
			Channel = e.Value.Channel;

			switch (e.Value.ChartState)
			{
				case ChartState.NEW:
					CreateChart(e.Value.ActualDataChannel);
					break;
				case ChartState.LIVE:
					// A filtered live update replaces whole series, while an unfiltered one
					// appends a single sample.
					if (e.Value.LiveDataChannel.isFilter)
					{
						UpdateChartWithFilter(e.Value.LiveDataChannel.FilterChannelData, e.Value.LiveDataChannel.FilterConfigData);
						break;
					}
					UpdateChart(e.Value.LiveDataChannel.NewChannelData, e.Value.LiveDataChannel.NewConfigData);
					break;
				case ChartState.ARCHIVE:
					CreateArchiveChart(e.Value.ArchiveDataChannel);
					break;
				case ChartState.CROP:
					CropPoints(e.Value.ActualDataChannel.ChannelData);
					break;
			}

			// Runs for every state: refreshes the tick format from the axis's actual range and
			// redraws without recomputing data.
			UpdateAxisFormat(true);
		}

		/// <summary>
		/// Clears the chart and rebuilds the time and value axes, four threshold series and the
		/// value series from the current data.
		/// </summary>
		private void CreateChart(NewChartDataInteraction.ActualData value)
		{
			_chart.Model.Axes.Clear();

			_chart.Model.Series.Clear();

			var minTime = DateTime.Now.AddDays(ViewModel.WINDOW.TotalDays * -1);
			var maxTime = DateTime.Now;

			// With more than one sample, the chart spans the data itself when its first sample is
			// newer than WINDOW, and otherwise the last 24 hours. With null data or at most one
			// sample, it spans the last MINIMUM_RANGE.
			if (value.ChannelData?.Count > 1)
			{
				var firstdate = value.ChannelData.FirstOrDefault().DateTime;

				if ((DateTime.Now - firstdate) < ViewModel.WINDOW)
				{
					minTime = firstdate;
					maxTime = value.ChannelData.LastOrDefault()?.DateTime ?? DateTime.Now;
				}
				else
				{
					minTime = DateTime.Now.AddDays(-1);
					maxTime = DateTime.Now;
				}
			}
			else
			{
				minTime = DateTime.Now.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);
				maxTime = DateTime.Now;
			}

			// Guards against an empty or reversed range by making it one minute wide.
			if (minTime >= maxTime)
				minTime = maxTime.AddMinutes(-1);

			var struffMin = DateTimeAxis.ToDouble(minTime);
			var stuffMax = DateTimeAxis.ToDouble(maxTime);

			var timeAxis = AddChartAxisX(struffMin,
											 stuffMax,
											 struffMin,
											 stuffMax);

			//AddAxisY
			_chart.Model.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });

			// One point per config record; a disabled threshold yields a NaN point, so the line is
			// not drawn for that record.
			var l = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.AlarmMax, !x.AlarmMaxEnable)).ToList();
			var m = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.AlarmMin, !x.AlarmMinEnable)).ToList();

			var y = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.WarningMax, !x.WarningMaxEnable)).ToList();
			var z = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.WarningMin, !x.WarningMinEnable)).ToList();


			var dd = value.ChannelData.Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError)).ToList();

			// With a single config record, a second point at maxTime turns the threshold into a
			// horizontal line; AlarmMax 80 at 10:00 becomes (10:00, 80) to (maxTime, 80).
			if (l.Count == 1 && value.ConfigData.Count == 1)
				l.Add(new DataPoint(DateTimeAxis.ToDouble(maxTime), l[0].Y));

			if (m.Count == 1 && value.ConfigData.Count == 1)
				m.Add(new DataPoint(DateTimeAxis.ToDouble(maxTime), m[0].Y));

			if (y.Count == 1 && value.ConfigData.Count == 1)
				y.Add(new DataPoint(DateTimeAxis.ToDouble(maxTime), y[0].Y));

			if (z.Count == 1 && value.ConfigData.Count == 1)
				z.Add(new DataPoint(DateTimeAxis.ToDouble(maxTime), z[0].Y));

			// Visibility follows the channel's current settings, separately from the per-record
			// NaN hiding.
			var alarmMax = new FastLineSeries
			{
				Color = OxyColors.Red,
				TrackerKey = stringTrackerAlarmMax,
				IsVisible = Channel.Settings.AlarmMaxEnable
			};

			var alarmMin = new FastLineSeries
			{
				Color = OxyColors.Red,
				TrackerKey = stringTrackerAlarmMin,
				IsVisible = Channel.Settings.AlarmMinEnable
			};

			var warningMax = new FastLineSeries
			{
				Color = OxyColors.Yellow,
				TrackerKey = stringTrackerWarningMax,
				IsVisible = Channel.Settings.WarningMaxEnable
			};

			var warningMin = new FastLineSeries
			{
				Color = OxyColors.Yellow,
				TrackerKey = stringTrackerWarningMin,
				IsVisible = Channel.Settings.WarningMinEnable
			};

			// The value line uses the colour string of the view model's Model, parsed by OxyPlot.
			var valueChannel = new FastLineSeries
			{
				Color = OxyColor.Parse(ViewModel.Model.Color),
				TrackerKey = stringTrackerValue
			};

			alarmMax.Points.AddRange(l);
			alarmMin.Points.AddRange(m);
			warningMax.Points.AddRange(y);
			warningMin.Points.AddRange(z);
			valueChannel.Points.AddRange(dd);

			// The value series is added last, so it is drawn over the threshold lines.
			_chart.Model.Series.Add(alarmMax);
			_chart.Model.Series.Add(alarmMin);
			_chart.Model.Series.Add(warningMax);
			_chart.Model.Series.Add(warningMin);
			_chart.Model.Series.Add(valueChannel);


			// Publishes the new range to the view model before ResetAllAxes clears any pan or zoom
			// and InvalidatePlot(true) recomputes from the data.
			UpdateMaxMin(minTime, maxTime);
			UpdateAxisFormat(timeAxis, minTime, maxTime, false);

			_chart.Model.ResetAllAxes();
			_chart.Model.InvalidatePlot(true);
		}

		/// <summary>
		/// Like CreateChart, but the range is the request's Start and End, all threshold series are
		/// visible, and a single config record is extended to End.
		/// </summary>
		private void CreateArchiveChart(NewChartDataInteraction.ArchiveData value)
		{
			_chart.Model.Axes.Clear();
			_chart.Model.Series.Clear();

			var struffMin = DateTimeAxis.ToDouble(value.Start);
			var stuffMax = DateTimeAxis.ToDouble(value.End);

			var timeAxis = AddChartAxisX(struffMin,
											 stuffMax,
											 struffMin,
											 stuffMax);

			//AddAxisY
			_chart.Model.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });

			var alarmMaxCd = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.AlarmMax, !x.AlarmMaxEnable)).ToList();
			var alarmMinCd = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.AlarmMin, !x.AlarmMinEnable)).ToList();

			var warningMaxCd = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.WarningMax, !x.WarningMaxEnable)).ToList();
			var warningMinCd = value.ConfigData.Select(x => GetDatePoint(x.DateTime, x.WarningMin, !x.WarningMinEnable)).ToList();

			var cd = value.ChannelData.Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError)).ToList();

			if (alarmMaxCd.Count == 1 && value.ConfigData.Count == 1)
				alarmMaxCd.Add(new DataPoint(stuffMax, alarmMaxCd[0].Y));

			if (alarmMinCd.Count == 1 && value.ConfigData.Count == 1)
				alarmMinCd.Add(new DataPoint(stuffMax, alarmMinCd[0].Y));

			if (warningMaxCd.Count == 1 && value.ConfigData.Count == 1)
				warningMaxCd.Add(new DataPoint(stuffMax, warningMaxCd[0].Y));

			if (warningMinCd.Count == 1 && value.ConfigData.Count == 1)
				warningMinCd.Add(new DataPoint(stuffMax, warningMinCd[0].Y));


			var alarmMax = new FastLineSeries
			{
				Color = OxyColors.Red,
				TrackerKey = stringTrackerAlarmMax,
				IsVisible = true
			};

			var alarmMin = new FastLineSeries
			{
				Color = OxyColors.Red,
				TrackerKey = stringTrackerAlarmMin,
				IsVisible = true
			};

			var warningMax = new FastLineSeries
			{
				Color = OxyColors.Yellow,
				TrackerKey = stringTrackerWarningMax,
				IsVisible = true
			};

			var warningMin = new FastLineSeries
			{
				Color = OxyColors.Yellow,
				TrackerKey = stringTrackerWarningMin,
				IsVisible = true
			};

			var valueChannel = new FastLineSeries
			{
				Color = OxyColor.Parse(ViewModel.Model.Color),
				TrackerKey = stringTrackerValue
			};

			alarmMax.Points.AddRange(alarmMaxCd);
			alarmMin.Points.AddRange(alarmMinCd);
			warningMax.Points.AddRange(warningMaxCd);
			warningMin.Points.AddRange(warningMinCd);
			valueChannel.Points.AddRange(cd);

			_chart.Model.Series.Add(alarmMax);
			_chart.Model.Series.Add(alarmMin);
			_chart.Model.Series.Add(warningMax);
			_chart.Model.Series.Add(warningMin);
			_chart.Model.Series.Add(valueChannel);


			UpdateMaxMin(value.Start, value.End);
			UpdateAxisFormat(timeAxis, value.Start, value.End, false);

			_chart.Model.ResetAllAxes();
			_chart.Model.InvalidatePlot(true);
		}

		/// <summary>
		/// t is one minute in the axis's day-based units (1/1440, about 0.000694). If the absolute
		/// span is shorter than that, both minimums move one minute earlier. MinimumRange stops
		/// zooming below one minute.
		/// </summary>
		private DateTimeAxis AddChartAxisX(double asboluteMinValue, double asboluteMaxValue, double minValue, double maxValue)
		{
			var t = DateTimeAxis.ToDouble(System.DateTime.Today.AddSeconds(60)) - DateTimeAxis.ToDouble(System.DateTime.Today);
			if (t > asboluteMaxValue - asboluteMinValue)
			{
				asboluteMinValue = asboluteMinValue - t;
				minValue = minValue - t;
			}

			var axis = new DateTimeAxis
			{
				Position = AxisPosition.Bottom,
				AbsoluteMinimum = asboluteMinValue,
				AbsoluteMaximum = asboluteMaxValue,
				Minimum = minValue,
				Maximum = maxValue,
				StringFormat = "dd.MM.yyyy",
				MinimumRange = t
			};

			_chart.Model.Axes.Add(axis);

			return axis;
		}

		/// <summary>
		/// Appends one sample to the value series and one config point to each threshold series,
		/// matched by tracker key; a series that cannot be cast to LineSeries is skipped.
		/// </summary>
		private void UpdateChart(ChannelData channel, ConfigData config)
		{
			var time = DateTimeAxis.ToDouble(System.DateTime.Now);
			var maxX = _chart.Model.DefaultXAxis.ActualMaximum;

			foreach (var series in _chart.Model.Series)
			{
				if (series.TrackerKey == stringTrackerValue)
					(series as LineSeries)?.Points.Add(GetDatePoint(channel.DateTime, channel.Value, channel.IsError));
                if (series.TrackerKey == stringTrackerAlarmMax)
                    (series as LineSeries)?.Points.Add(GetDatePoint(config.DateTime, config.AlarmMax, !config.AlarmMaxEnable));
				if (series.TrackerKey == stringTrackerAlarmMin)
					(series as LineSeries)?.Points.Add(GetDatePoint(config.DateTime, config.AlarmMin, !config.AlarmMinEnable));
				if (series.TrackerKey == stringTrackerWarningMax)
					(series as LineSeries)?.Points.Add(GetDatePoint(config.DateTime, config.WarningMax, !config.WarningMaxEnable));
				if (series.TrackerKey == stringTrackerWarningMin)
					(series as LineSeries)?.Points.Add(GetDatePoint(config.DateTime, config.WarningMin, !config.WarningMinEnable));
			}

			// The axis range is recomputed from the value series only.
			var l = (_chart.Model.Series.FirstOrDefault(x => x.TrackerKey == stringTrackerValue) as LineSeries);

			if (l != null)
				UpdateChartRangeTime(l);

			// Failures while resetting or redrawing are sent to App Center Crashes and swallowed,
			// so a live update never ends the fragment.
			try
			{
				_chart.Model.ResetAllAxes();
				_chart.Model.InvalidatePlot(true);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Replaces every series' points with the filtered lists, each series found by its tracker
		/// key.
		/// </summary>
		private void UpdateChartWithFilter(List<ChannelData> channel, List<ConfigData> config)
		{
			var time = DateTimeAxis.ToDouble(System.DateTime.Now);
			var maxX = _chart.Model.DefaultXAxis.ActualMaximum;

			foreach (var series in _chart.Model.Series)
			{
				if (series.TrackerKey == stringTrackerValue)
				{
					var d = channel.Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(d);
				}
				if (series.TrackerKey == stringTrackerAlarmMax)
				{
					var d = config.Select(x => GetDatePoint(x.DateTime, x.AlarmMax, !x.AlarmMaxEnable)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(d);
				}
				if (series.TrackerKey == stringTrackerAlarmMin)
				{
					var d = config.Select(x => GetDatePoint(x.DateTime, x.AlarmMin, !x.AlarmMinEnable)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(d);
				}
				if (series.TrackerKey == stringTrackerWarningMax)
				{
					var d = config.Select(x => GetDatePoint(x.DateTime, x.WarningMax, !x.WarningMaxEnable)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(d);
				}
				if (series.TrackerKey == stringTrackerWarningMin)
				{
					var d = config.Select(x => GetDatePoint(x.DateTime, x.WarningMin, !x.WarningMinEnable)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(d);
				}
			}

			var l = (_chart.Model.Series.FirstOrDefault(x => x.TrackerKey == stringTrackerValue) as LineSeries);

			if (l != null)
				UpdateChartRangeTime(l);

            try
            {
				_chart.Model.ResetAllAxes();
				_chart.Model.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
				Crashes.TrackError(ex);
            }
		}

		/// <summary>
		/// Sets the time axis to span the value line, from its first to its last point, and
		/// overwrites any pan or zoom. For example, with points from 10:00 to 10:05, a one-hour
		/// WINDOW and the time 10:06, the range is 10:00 to 10:05.
		/// </summary>
		private void UpdateChartRangeTime(LineSeries valueLine)
		{
			var minTime = DateTime.Now.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);
			var maxTime = DateTime.Now;

			if (valueLine.Points.Count > 0)
			{
				minTime = DateTimeAxis.ToDateTime(valueLine.Points.FirstOrDefault().X);
				maxTime = DateTimeAxis.ToDateTime(valueLine.Points.LastOrDefault().X);
			}

			// A single point gives min equal to max, so the range is widened back by
			// MINIMUM_RANGE.
			if (minTime >= maxTime)
				minTime = maxTime.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);

			var xAxis = _chart.Model.DefaultXAxis;

			// If the first point is older than WINDOW, only the last WINDOW before the final point
			// is shown.
			if ((DateTime.Now - minTime) >= ViewModel.WINDOW)
				minTime = maxTime.AddMinutes(ViewModel.WINDOW.TotalMinutes * -1);

			var timeMin = DateTimeAxis.ToDouble(minTime);
			var timeMax = DateTimeAxis.ToDouble(maxTime);

			// MINIMUM_RANGE converted to axis units; a span shorter than this is widened to the
			// left.
			var axisMin = DateTimeAxis.ToDouble(System.DateTime.Today.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds)) - DateTimeAxis.ToDouble(System.DateTime.Today);

			if (axisMin > timeMax - timeMin)
				timeMin = timeMin - axisMin;

			xAxis.AbsoluteMinimum = timeMin;
			xAxis.AbsoluteMaximum = timeMax;
			xAxis.Minimum = xAxis.AbsoluteMinimum;
			xAxis.Maximum = xAxis.AbsoluteMaximum;

			var min = DateTimeAxis.ToDateTime(timeMin);
			var max = DateTimeAxis.ToDateTime(timeMax);

			UpdateMaxMin(min, max);
			UpdateAxisFormat(xAxis, min, max, false);
		}

		/// <summary>
		/// Replaces only the value line; the thresholds and the axes stay as they are.
		/// </summary>
		private void CropPoints(List<ChannelData> channel)
		{
			foreach (var series in _chart.Model.Series)
			{
				if (series.TrackerKey == stringTrackerValue)
				{
					var l = channel.Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError)).ToList();
					(series as LineSeries)?.Points.Clear();
					(series as LineSeries)?.Points.AddRange(l);
				}
			}

			_chart.Model.InvalidatePlot(true);
		}

		/// <summary>
		/// A hidden point keeps its time but gets a NaN value, so OxyPlot does not draw it.
		/// </summary>
		private DataPoint GetDatePoint(DateTime x, double y, bool hide)
		{
			if (hide)
				return new DataPoint(DateTimeAxis.ToDouble(x), double.NaN);
			else
				return new DataPoint(DateTimeAxis.ToDouble(x), y);
		}

		/// <summary>
		/// Scale bounds are the unpadded range, and filter bounds add scope_factor on each side.
		/// For 10:00 to 11:00, delataX is 18 minutes, so the filter spans 9:42 to 11:18.
		/// </summary>
		private void UpdateMaxMin(DateTime newBegin, DateTime newEnd)
		{
			var delataX = (long)((newEnd.Ticks - newBegin.Ticks) * scope_factor);

			ViewModel.ChartData.FilterBeginDate = new DateTime(newBegin.Ticks - delataX);
			ViewModel.ChartData.FilterEndDate = new DateTime(newEnd.Ticks + delataX);

			ViewModel.ChartData.ScaleBeginX = newBegin.Ticks;
			ViewModel.ChartData.ScaleEndX = newEnd.Ticks;

			// Here min holds the Y axis's actual maximum and max its actual minimum. For a Y range
			// of 0 to 100, deltaY is 30 and the filter spans -30 to 130. The cast to long
			// truncates, so a span below about 3.34 gets no padding.
			var min = _chart.Model.DefaultYAxis.ActualMaximum;
			var max = _chart.Model.DefaultYAxis.ActualMinimum;
			var deltaY = (long)((min - max)* scope_factor);

			ViewModel.ChartData.FilterMinValue = max-deltaY;
			ViewModel.ChartData.FilterMaxValue = min + deltaY;

			ViewModel.ChartData.ScaleMinY = max;
			ViewModel.ChartData.ScaleMaxY = min;

			CallDateRange(newBegin, newEnd);
		}

		/// <summary>
		/// Останавливаем live, если последняя точка больше, чем текущий X
		/// </summary>
		private bool NeedToStopLive()
		{
			// Takes the largest last X over all line series; the method returns true when that
			// point lies past the visible maximum.
			var lastX = double.MinValue;
			foreach (var item in _chart.Model.Series)
			{
				if (((item as LineSeries)?.Points.LastOrDefault().X ?? double.MinValue) > lastX)
					lastX = (item as LineSeries).Points.LastOrDefault().X;
			}

			return _chart.Model.DefaultXAxis.ActualMaximum < lastX;
		}


		/// <summary>
		/// The overload used while touching: any positive horizontal translation pauses live
		/// updates, and the scale delta is ignored.
		/// </summary>
		private bool NeedToStopLive(double deltaTransition, double deltaScale)
		{
			return deltaTransition > 0;
		}

		private void UpdateAxisFormat(bool invalidate)
		{
			var axis = _chart.Model.DefaultXAxis;

			if (axis == null)
				return;

			UpdateAxisFormat(axis, DateTimeAxis.ToDateTime(axis.ActualMinimum), DateTimeAxis.ToDateTime(axis.ActualMaximum), invalidate);
		}

		private void UpdateAxisFormat(Axis axis, DateTime min, DateTime max, bool invalidate)
		{
			if (axis == null)
				return;

			var dateDelta = max - min;

			// Example spans: 3 days gives dd.MM.yyyy, 5 hours gives HH:mm, and 90 minutes gives
			// HH:mm:ss. Days and Hours are separate fields of the TimeSpan, so 1 day 1 hour also
			// gives HH:mm:ss.
			if (dateDelta.Days > 60)
				axis.StringFormat = "MMMM.yyyy";
			else if (dateDelta.Days > 1)
				axis.StringFormat = "dd.MM.yyyy";
			else if (dateDelta.Hours > 2)
				axis.StringFormat = "HH:mm";
			else
				axis.StringFormat = "HH:mm:ss";

			// false redraws with the current data, without recomputing it.
			if (invalidate)
				_chart.Model.InvalidatePlot(false);
		}


		/// <summary>
		/// Does nothing until a value series exists; Reset discards pan and zoom, and the label is
		/// then taken from the axis's actual range.
		/// </summary>
		private void ResetAllAxis()
		{
			if (_chart.Model.Series.FirstOrDefault(x => x.TrackerKey == stringTrackerValue) as LineSeries == null)
				return;

			_chart.Model.DefaultXAxis.Reset();
			_chart.Model.DefaultYAxis.Reset();

			_chart.InvalidatePlot(true);

			CallDateRange(DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMinimum), DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMaximum));
		}


		/// <summary>
		/// Spans of a day or more, or spans that cross midnight, show both dates; 23:00 to 01:00
		/// the next day gives two dates, while 09:00 to 17:00 gives one.
		/// </summary>
		private void CallDateRange(DateTime min, DateTime max)
		{
			if (_chart.Model.DefaultXAxis == null)
				return;

			if ((max - min).TotalDays >= 1)
				ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy") + " - " + max.ToString("dd.MM.yyyy");
			else if (max.Year != min.Year || max.Month != min.Month || max.Day != min.Day)
				ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy") + " - " + max.ToString("dd.MM.yyyy");
			else
				ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy");
		}

		/// <summary>
		/// Runs on each touch step. It may pause live updates, then sends the visible range to the
		/// view model's filter using the overload that matches the axes present, and refreshes the
		/// label.
		/// </summary>
		private void PlotModel_TouchDelta(object sender, OxyTouchEventArgs e)
		{
			_chart.InvalidatePlot(false);

			if (NeedToStopLive(e.DeltaTranslation.X, e.DeltaScale.X))
				ViewModel.PauseCommand.Execute();

			var axis = _chart.Model.DefaultXAxis;
			var yAxis = _chart.Model.DefaultYAxis;

			if (axis != null && yAxis != null)
				ViewModel.CallFilter(DateTimeAxis.ToDateTime(axis.ActualMinimum), DateTimeAxis.ToDateTime(axis.ActualMaximum), yAxis.ActualMinimum, yAxis.ActualMaximum);
			else if (axis != null)
				ViewModel.CallFilter(DateTimeAxis.ToDateTime(axis.ActualMinimum), DateTimeAxis.ToDateTime(axis.ActualMaximum));
			else if (yAxis != null)
				ViewModel.CallFilter(yAxis.ActualMinimum, yAxis.ActualMaximum);

			CallDateRange(DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMinimum), DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMaximum));

			// If horizontal movement exceeds vertical movement by more than 0.3, only the time
			// axis pans and zooms; otherwise only the value axis does.
			var dx = Math.Abs(e.DeltaTranslation.X);
			var dy = Math.Abs(e.DeltaTranslation.Y);

			if (dx > dy + 0.3)
			{
				_chart.Model.DefaultXAxis.IsZoomEnabled = true;
				if (yAxis != null) yAxis.IsZoomEnabled = false;
				_chart.Model.DefaultXAxis.IsPanEnabled = true;
				if (yAxis != null) yAxis.IsPanEnabled = false;
			}
			else
			{
				_chart.Model.DefaultXAxis.IsZoomEnabled = false;
				if (yAxis != null) yAxis.IsZoomEnabled = true;
				_chart.Model.DefaultXAxis.IsPanEnabled = false;
				if (yAxis != null) yAxis.IsPanEnabled = true;
			}

			UpdateAxisFormat(true);
		}

		/// <summary>
		/// The reset button restores both axes and then reports their absolute bounds to the
		/// filter, first the time and value bounds together and then the value bounds alone.
		/// </summary>
		public void OnClick(View v)
		{
			if (v.Id == Resource.Id.resetScope)
			{
				var xAxis = _chart.Model.DefaultXAxis;
				var yAxis = _chart.Model.DefaultYAxis;

				if (xAxis == null || yAxis == null)
					return;

				ResetAllAxis();
				ViewModel.CallFilter(DateTimeAxis.ToDateTime(xAxis.AbsoluteMinimum), DateTimeAxis.ToDateTime(xAxis.AbsoluteMaximum), yAxis.AbsoluteMinimum, yAxis.AbsoluteMaximum);
				_chart.InvalidatePlot(true);
				ViewModel.CallFilter(yAxis.AbsoluteMinimum, yAxis.AbsoluteMaximum);
				_chart.InvalidatePlot(true);
			}
		}

		/// <summary>
		/// Detaches the touch handler from the model before the view is torn down.
		/// </summary>
		public override void OnDestroyView()
		{
			_chart.Model.TouchDelta -= PlotModel_TouchDelta;
			base.OnDestroyView();
		}
	}
}
