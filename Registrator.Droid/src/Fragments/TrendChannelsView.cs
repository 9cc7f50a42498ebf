/*
 * Shows per-channel measurements as a time chart built with OxyPlot, above a list of channels in a
 * recycler view, and keeps the chart in step with the view model. The view model drives the chart
 * through a bound interaction: OnInteractionRequested picks an action by ChartState, then builds a
 * live or archive chart, appends new samples, or replaces series points with filtered or cropped
 * sets. Touch handlers on the plot model pause live updates on a rightward drag and send the
 * visible axis ranges back to the view model as filter requests. They also decide whether the X or
 * Y axis pans and zooms, and show or hide the tracker when a touch ends. Visible ranges are
 * written into ViewModel.ChartData as padded filter bounds, exact scale bounds and a date-range
 * caption. OnCreateView must find the views before OnViewCreated creates the PlotModel, and every
 * chart method depends on that model.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using Registrator.Core;
using Registrator.Droid.Customs.Chart;
using Registrator.DAL;
using Registrator.UI;
using Registrator.UI.Interactions;
using Registrator.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Droid.Fragments
{
    /// <summary>
    /// Presented inside the content_frame of the MainViewModel host and not added to the back
    /// stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    public class TrendChannelsView : MvxFragment<TrendChannelsViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Bound one-way from the view model in OnViewCreated. The setter detaches the handler from
        /// any previous instance so a rebind does not leave two subscriptions that would each
        /// redraw the chart.
        /// </summary>
        public IMvxInteraction<MultiNewCharDataInteraction> Interaction
        {
            get { return _interaction; }
            set
            {
                if (_interaction != null)
                    _interaction.Requested -= OnInteractionRequested;

                _interaction = value;
                _interaction.Requested += OnInteractionRequested;
            }

        }
        /// <summary>
        /// Same subscribe and unsubscribe pattern as Interaction, for a bool interaction handled by
        /// OnCallInteractionRequested.
        /// </summary>
        public IMvxInteraction<bool> CallInteraction
        {
            get { return _callInteraction; }
            set
            {
                if (_callInteraction != null)
                    _callInteraction.Requested -= OnCallInteractionRequested;

                _callInteraction = value;
                _callInteraction.Requested += OnCallInteractionRequested;
            }

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Despite its name, this variable is the inflated root view with MvvmCross bindings;
            // all child views are looked up from it and it is returned.
            View ignored = this.BindingInflate(Resource.Layout.Fr_TrendChannels, container, false);

            _recyclerChannels = ignored.FindViewById<MvxRecyclerView>(Resource.Id.recyclerCards);
            // The channel list scrolls vertically, and each item is separated by the divider_card
            // drawable.
            var layoutManager = new LinearLayoutManager((ignored).Context);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            _recyclerChannels.SetLayoutManager(layoutManager);
            var dividerItemDecoration = new DividerItemDecoration((ignored).Context, layoutManager.Orientation);
            dividerItemDecoration.SetDrawable(Resources.GetDrawable(Resource.Drawable.divider_card, Android.App.Application.Context.Theme));
            _recyclerChannels.AddItemDecoration(dividerItemDecoration);

            _chart = ignored.FindViewById<PlotView>(Resource.Id.plot_view);
            _resetScope = ignored.FindViewById<ImageView>(Resource.Id.reset_scope);
            // The fragment itself handles the reset button click, in OnClick.
            _resetScope.SetOnClickListener(this);
            _dateText = ignored.FindViewById<TextView>(Resource.Id.grafic_data);

            return ignored;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var bindingSet = this.CreateBindingSet<TrendChannelsView, TrendChannelsViewModel>();
            // Applying this binding calls the Interaction setter, which is what subscribes
            // OnInteractionRequested.
            bindingSet.Bind(this).For(view => view.Interaction).To(viewModel => viewModel.Interaction).OneWay();
            bindingSet.Apply();

            // A fresh PlotModel is created for each created view; OnDestroyView detaches the
            // handlers added below.
            _chart.Model = new OxyPlot.PlotModel();
            // Placeholder X axis from midnight today to now, used both as the absolute and the
            // visible range, until CreateChart or CreateArchiveChart replaces all axes.
            AddChartAxisX(OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(0)), OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Now)
                                        , OxyPlot.Axes.DateTimeAxis.ToDouble(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(0)), OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Now));

            _chart.Model.TouchDelta += PlotModel_TouchDelta;
            _chart.Model.TouchCompleted += Model_TouchCompleted;

            _chart.Model.TrackerChanged += Model_TrackerChanged;

            // The tracker wraps this model so hit results collected from TrackerChanged can be
            // shown when a touch completes.
            _tracker = new Tracker(_chart.Model);
        }
        /// <summary>
        /// Records the latest hit and arms the tracker. A null hit result is ignored, so it neither
        /// clears the stored hit nor disarms the flag.
        /// </summary>
        private void Model_TrackerChanged(object sender, TrackerEventArgs e)
        {
            if (e.HitResult == null) return;
            _trackerHitResult = e.HitResult;
            enableTracker = true;
        }

        /// <summary>
        /// Runs at the end of a touch. If a hit was recorded since the last touch, the tracker is
        /// shown and disarmed; otherwise it is hidden. Nothing happens while BLChannels is null.
        /// </summary>
        private void Model_TouchCompleted(object sender, OxyTouchEventArgs e)
        {
            if (ViewModel.BLChannels != null)
            {
                if (enableTracker)
                {
                    _tracker.ShowTracker(_trackerHitResult, ViewModel.BLChannels.ChannelConverter());
                    enableTracker = false;
                }
                else _tracker.HideTracker();
            }
            else return;
        }

        private void OnInteractionRequested(object sender, MvxValueEventArgs<MultiNewCharDataInteraction> e)
        {
            switch (e.Value.ChartState)
            {
                case UI.Interactions.ChartState.CreateChart:
                    CreateChart(e.Value.ActualChannelData);
                    break;
                case UI.Interactions.ChartState.UpdateChart:
                    // Live updates either append one sample per channel or, while a filter is
                    // active, replace whole series with the filtered points.
                    if (!e.Value.LiveChannelData.IsFilter) UpdateChart(e.Value.LiveChannelData.NewData);
                    else UpdateChartWithFilter(e.Value.LiveChannelData.FilterData);
                    break;
                case UI.Interactions.ChartState.ArchiveChart:
                    CreateArchiveChart(e.Value.ArchiveChannelData);
                    break;
                case UI.Interactions.ChartState.CropChart:
                    CropPoints(e.Value.ActualChannelData);
                    break;
            }
            // Runs after every state so the X label format follows the current visible span. It
            // redraws without updating data.
            UpdateAxisFormat(true);
        }

        /// <summary>
        /// Rebuilds the live chart from scratch: clears axes and series, picks a time range, adds
        /// one series per channel key, then resets the axes to that range.
        /// </summary>
        private void CreateChart(Dictionary<byte, List<ChannelData>> valueActualChannelData)
        {
            _chart.Model.Axes.Clear();
            _chart.Model.Series.Clear();

            DateTime start = DateTime.Now.AddDays(ViewModel.WINDOW.TotalDays * -1);
            DateTime end = DateTime.Now;

            // A real range is used only when some channel has at least two samples. If the first
            // sample lies within WINDOW of now, the range runs from the first to the last sample.
            // Otherwise it is the last WINDOW ending now. With fewer samples, only the last
            // MINIMUM_RANGE is shown.
            if (valueActualChannelData.Any(x => x.Value.Count > 1))
            {
                DateTime newStart = ViewModel.GetFirstDate(valueActualChannelData);
                DateTime newEnd = ViewModel.GetLastDate(valueActualChannelData);

                if (DateTime.Now - newStart < ViewModel.WINDOW)
                {
                    start = newStart;
                    end = newEnd;
                }
                else
                {
                    start = DateTime.Now.AddDays(ViewModel.WINDOW.TotalDays * -1);
                    end = DateTime.Now;
                }
            }
            else
            {
                start = DateTime.Now.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);
                end = DateTime.Now;
            }

            // Guards against an empty or inverted range, for example equal first and last dates,
            // by starting one minute before the end.
            if (start >= end)
                start = end.AddMinutes(-1);
            var startDouble = OxyPlot.Axes.DateTimeAxis.ToDouble(start);
            var endDouble = OxyPlot.Axes.DateTimeAxis.ToDouble(end);
            var axesX = AddChartAxisX(startDouble, endDouble, startDouble, endDouble);
            _chart.Model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

            foreach (var kv in valueActualChannelData)
            {
                var datePoints = kv.Value
                    .Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError))
                    .ToList();
                // TrackerKey holds the channel number as a string. UpdateChart,
                // UpdateChartWithFilter and CropPoints use it to match incoming channel data to
                // this series.
                var line = new FastLineSeries
                {
                    Color = OxyPlot.OxyColor.Parse(ViewModel.GetHexColorByNumber(kv.Key)),
                    TrackerKey = kv.Key.ToString()
				};
                line.Points.AddRange(datePoints);
                _chart.Model.Series.Add(line);
            }

            // Filter bounds and the date caption are derived from the chosen range before
            // ResetAllAxes drops any user zoom or pan.
            UpdateMaxMin(start, end);
            UpdateAxisFormat(axesX, start, end, false);

            _chart.Model.ResetAllAxes();
            _chart.Model.InvalidatePlot(true);
        }

        /// <summary>
        /// Replaces the points of each series that has a matching channel key with the filtered
        /// list. Series without an entry keep their points. The time axis is then recomputed.
        /// </summary>
        private void UpdateChartWithFilter(Dictionary<byte, List<ChannelData>> filterLiveData)
        {
            foreach(var series in _chart.Model.Series)
            {
                foreach(var kv in filterLiveData)
                {
                    if(series.TrackerKey == kv.Key.ToString())
                    {
                        var datePoints = kv.Value
                                            .Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError))
                                            .ToList();
                        (series as LineSeries)?.Points.Clear();
                        (series as LineSeries)?.Points.AddRange(datePoints);
                    }
                }
            }
            UpdateChartRangeTime();
        }

        /// <summary>
        /// Appends one new sample to each series whose channel key appears in the update, then
        /// moves the time axis to cover the data.
        /// </summary>
        private void UpdateChart(Dictionary<byte, ChannelData> valueNewChannelData)
        {
            foreach (var series in _chart.Model.Series)
            {
                foreach (var kv in valueNewChannelData)
                {
                    if (series.TrackerKey == kv.Key.ToString())
                    {
                        (series as LineSeries)?.Points.Add(GetDatePoint(kv.Value.DateTime, kv.Value.Value, kv.Value.IsError));
                    }
                }
            }
            UpdateChartRangeTime();
        } 
        /// <summary>
        /// Recomputes the X axis from ViewModel.ChartData.Data. When no channel has samples, it
        /// falls back to the last MINIMUM_RANGE ending now.
        /// </summary>
        private void UpdateChartRangeTime()
        {
            DateTime start = DateTime.Now.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);
            DateTime end = DateTime.Now;
            if(ViewModel.MaxCounts(ViewModel.ChartData.Data) != 0)
            {
                start = ViewModel.GetFirstDate(ViewModel.ChartData.Data);
                end = ViewModel.GetLastDate(ViewModel.ChartData.Data);
            }
                
            if (start >= end)
                start = end.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds * -1);

            double startDate;
            var axis = _chart.Model.DefaultXAxis;
            // Starts at the first sample while it is within WINDOW of now; otherwise it shows only
            // the last WINDOW before the newest sample.
            if (DateTime.Now - start < ViewModel.WINDOW)
                startDate = OxyPlot.Axes.DateTimeAxis.ToDouble(start);
            else
                startDate = OxyPlot.Axes.DateTimeAxis.ToDouble(end.AddMinutes(ViewModel.WINDOW.TotalMinutes * -1));

            var endDate = OxyPlot.Axes.DateTimeAxis.ToDouble(end);
            // MINIMUM_RANGE expressed in DateTimeAxis units, which are days, so 60 seconds is
            // 60/86400, about 0.000694.
            var minimumRange = OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Today.AddSeconds(ViewModel.MINIMUM_RANGE.TotalSeconds)) - OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Today);
            // A span shorter than the minimum pushes the start back by the whole minimum range. A
            // 10 s span with a 60 s minimum therefore starts 70 s before the end.
            if (minimumRange > endDate - startDate)
            {
                startDate -= minimumRange;
            }

            // Absolute limits equal the visible range, so the user cannot pan outside the current
            // data window.
            axis.Minimum = startDate;
            axis.Maximum = endDate;
            axis.AbsoluteMinimum = startDate;
            axis.AbsoluteMaximum = endDate;

            // Converted back from the possibly widened doubles so the filter bounds and label
            // format match what is actually shown.
            var startTime = OxyPlot.Axes.DateTimeAxis.ToDateTime(startDate);
            var endTime = OxyPlot.Axes.DateTimeAxis.ToDateTime(endDate);
            UpdateMaxMin(startTime, endTime);
            UpdateAxisFormat(axis, startTime, endTime, false);

            _chart.Model.ResetAllAxes();
            _chart.Model.InvalidatePlot(true);
        }
        /// <summary>
        /// Replaces the points of matching series with the cropped lists. Axes and filter bounds
        /// are left as they are; only the plot is redrawn with data update.
        /// </summary>
        private void CropPoints(Dictionary<byte, List<ChannelData>> cropList)
        {
            foreach (var series in _chart.Model.Series)
            {
                foreach (var kv in cropList)
                {
                    if (series.TrackerKey == kv.Key.ToString())
                    {
                        var datePoints = kv.Value
                                            .Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError))
                                            .ToList();
                        (series as LineSeries)?.Points.Clear();
                        (series as LineSeries)?.Points.AddRange(datePoints);
                    }
                }
            }
            _chart.Model.InvalidatePlot(true);

        }
        /// <summary>
        /// Like CreateChart, but the range comes directly from the archive's Start and End, with no
        /// WINDOW or MINIMUM_RANGE clamping.
        /// </summary>
        private void CreateArchiveChart(MultiNewCharDataInteraction.ArchiveData valueArchiveChannelData)
        {
            _chart.Model.Axes.Clear();
            _chart.Model.Series.Clear();

            var startDouble = OxyPlot.Axes.DateTimeAxis.ToDouble(valueArchiveChannelData.Start);
            var endDouble = OxyPlot.Axes.DateTimeAxis.ToDouble(valueArchiveChannelData.End);
			var axesX = AddChartAxisX(startDouble, endDouble, startDouble, endDouble);
			_chart.Model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

            foreach (var kv in valueArchiveChannelData.ChannelData)
            {
                var datePoints = kv.Value
                    .Select(x => GetDatePoint(x.DateTime, x.Value, x.IsError))
                    .ToList();
                var line = new FastLineSeries
                {
                    Color = OxyPlot.OxyColor.Parse(ViewModel.GetHexColorByNumber(kv.Key)),
                    TrackerKey = kv.Key.ToString()
                };
                line.Points.AddRange(datePoints);
                _chart.Model.Series.Add(line);
            }

            UpdateMaxMin(valueArchiveChannelData.Start, valueArchiveChannelData.End);
            UpdateAxisFormat(axesX, valueArchiveChannelData.Start, valueArchiveChannelData.End, false);

            _chart.Model.ResetAllAxes();
            _chart.Model.InvalidatePlot(true);
        }

        /// <summary>
        /// Creates and adds the bottom time axis. MinimumRange stops zooming in below one minute.
        /// If the absolute span is under one minute, the absolute minimum moves one minute earlier
        /// while the visible minimum and maximum stay as passed. For example, a 20 s span gets an
        /// absolute span of 80 s.
        /// </summary>
        private OxyPlot.Axes.DateTimeAxis AddChartAxisX(double asboluteMinValue, double asboluteMaxValue, double minValue, double maxValue)
        {
            var minimumRange = OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Today.AddSeconds(60)) - OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Today);
            if (minimumRange > asboluteMaxValue - asboluteMinValue)
            {
                asboluteMinValue -= minimumRange;
            }
            var axis = new OxyPlot.Axes.DateTimeAxis()
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                AbsoluteMinimum = asboluteMinValue,
                AbsoluteMaximum = asboluteMaxValue,
                Minimum = minValue,
                Maximum = maxValue,
                StringFormat = "dd.MM.yyyy",
                MinimumRange = minimumRange
            };

            _chart.Model.Axes.Add(axis);
            return axis;
        }
        /// <summary>
        /// Converts a sample to a plot point. Error samples keep their time but get a NaN value, so
        /// no drawable value is plotted for them.
        /// </summary>
        private DataPoint GetDatePoint(DateTime x, double y, bool isError = false)
        {
            if(isError)
                return new DataPoint(DateTimeAxis.ToDouble(x), double.NaN);
            return new DataPoint(DateTimeAxis.ToDouble(x), y);
        }

        /// <summary>
        /// Builds the date caption, but only while an X axis exists. A span of one day or more
        /// shows "start - end". A shorter span crossing midnight, such as 23:30 to 00:15, also
        /// shows both dates. A span within one calendar day shows a single date.
        /// </summary>
        private void CallDateRange(DateTime min, DateTime max)
        {
            if (_chart.Model.DefaultXAxis != null)
            {
                if((max - min).TotalDays >= 1)
                    ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy") + " - " + max.ToString("dd.MM.yyyy");
                else
                {
                    if(max.Year != min.Year || max.Month != min.Month || max.Day != min.Day)
                        ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy") + " - " + max.ToString("dd.MM.yyyy");
                    else ViewModel.ChartData.DateRange = min.ToString("dd.MM.yyyy");
                }
            }
        }

        /// <summary>
        /// Finds the largest last X over all line series. An empty series contributes the default
        /// point's X of 0. The result is true when the visible maximum ends before that newest
        /// point.
        /// </summary>
        private bool NeedToStopLive()
        {
            var lastX = double.MinValue;
            foreach (var s in _chart.Model.Series)
            {
                if ((s as LineSeries)?.Points.LastOrDefault().X is double x && x > lastX)
                {
                    lastX = x;
                }
            }
            return _chart.Model.DefaultXAxis.ActualMaximum < lastX;
        }

        /// <summary>
        /// True only for a positive horizontal translation, a drag to the right toward older times.
        /// The scale delta is ignored.
        /// </summary>
        private bool NeedToStopLive(double deltaTransition, double deltaScale)
        {
            if (deltaTransition > 0)
                return true;
            else return false;

        }

        private void PlotModel_TouchDelta(object sender, OxyTouchEventArgs e)
        {
            // Dragging right pauses the live feed so new samples do not pull the view away from
            // the range being inspected.
            if (NeedToStopLive(e.DeltaTranslation.X, e.DeltaScale.X))
                ViewModel.PauseCommand.Execute();

            var axisX = _chart.Model.DefaultXAxis;
            var axisY = _chart.Model.DefaultYAxis;
            // The filter overload is chosen by which axes exist, passing the visible time range,
            // value range, or both.
            if(axisX != null && axisY != null)
                ViewModel.CallFilter(OxyPlot.Axes.DateTimeAxis.ToDateTime(axisX.ActualMinimum), OxyPlot.Axes.DateTimeAxis.ToDateTime(axisX.ActualMaximum), axisY.ActualMinimum, axisY.ActualMaximum);
            else if(axisX != null)
                ViewModel.CallFilter(OxyPlot.Axes.DateTimeAxis.ToDateTime(axisX.ActualMinimum), OxyPlot.Axes.DateTimeAxis.ToDateTime(axisX.ActualMaximum));
            else if (axisY != null)
                ViewModel.CallFilter(axisY.ActualMinimum, axisY.ActualMaximum);

            CallDateRange(OxyPlot.Axes.DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMinimum), OxyPlot.Axes.DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMaximum));

            // Locks the gesture to its dominant direction. The X axis gets pan and zoom only when
            // horizontal movement exceeds vertical by more than 0.3. For example, (5, 2) selects X
            // because 5 > 2.3, while (1, 0.9) selects Y because 1 is not greater than 1.2.
            double x = Math.Abs(e.DeltaTranslation.X);
            double y = Math.Abs(e.DeltaTranslation.Y);
            if (x > y + 0.3)
            {
                _chart.Model.DefaultXAxis.IsZoomEnabled = true;
                if (axisY != null) axisY.IsZoomEnabled = false;
                _chart.Model.DefaultXAxis.IsPanEnabled = true;
                if (axisY != null) axisY.IsPanEnabled = false;
            }
            else
            {
                _chart.Model.DefaultXAxis.IsZoomEnabled = false;
                if (axisY != null) axisY.IsZoomEnabled = true;
                _chart.Model.DefaultXAxis.IsPanEnabled = false;
                if (axisY != null) axisY.IsPanEnabled = true;
            }

            UpdateAxisFormat(true);
        }

        /// <summary>
        /// Convenience overload that uses the current visible X range.
        /// </summary>
        private void UpdateMaxMin()
        {
            var newEnd = OxyPlot.Axes.DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMaximum);
            var newBegin = OxyPlot.Axes.DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMinimum);
            UpdateMaxMin(newBegin, newEnd);
        }
        /// <summary>
        /// Does nothing without a Y axis. Time filter bounds extend the range by 30% on each side,
        /// so a 10-minute view filters 16 minutes. The scale fields keep the exact visible ticks.
        /// </summary>
        private void UpdateMaxMin(DateTime newBegin, DateTime newEnd)
        {
            if (_chart.Model.DefaultYAxis != null)
            {
                var deltaX = (long)((newEnd.Ticks - newBegin.Ticks) * 0.3);
                ViewModel.ChartData.FilterBeginDate = new DateTime(newBegin.Ticks - deltaX);
                ViewModel.ChartData.FilterEndDate = new DateTime(newEnd.Ticks + deltaX);
                ViewModel.ChartData.ScaleBeginX = newBegin.Ticks;
                ViewModel.ChartData.ScaleEndX = newEnd.Ticks;

                var maxY = _chart.Model.DefaultYAxis.ActualMaximum;
                var minY = _chart.Model.DefaultYAxis.ActualMinimum;
                // The value filter bounds are padded by 30% of the visible Y span, so a 0 to 100
                // view filters from -30 to 130.
                deltaX = (long)((maxY - minY) * 0.3);

                ViewModel.ChartData.FilterMinValue = minY - deltaX;
                ViewModel.ChartData.FilterMaxValue = maxY + deltaX;
                ViewModel.ChartData.ScaleMinY = minY;
                ViewModel.ChartData.ScaleMaxY = maxY;
                CallDateRange(newBegin, newEnd);
            }
        }
        private void OnCallInteractionRequested(object sender, MvxValueEventArgs<bool> e)
        {
            _ = _chart.Model.DefaultXAxis;
        }

        /// <summary>
        /// Re-evaluates the label format from the axis' current visible range.
        /// </summary>
        private void UpdateAxisFormat(bool invalidate)
        {
            var axis = _chart.Model.DefaultXAxis;
            if(axis != null)
                UpdateAxisFormat(axis, DateTimeAxis.ToDateTime(axis.ActualMinimum), DateTimeAxis.ToDateTime(axis.ActualMaximum), invalidate);
        }

        /// <summary>
        /// Chooses the format from TimeSpan components, not totals. A 36-hour span is 1 day and 12
        /// hours, so Days is not above 1 but Hours is above 2, which gives HH:mm. Spans over 60
        /// days show the month name and year.
        /// </summary>
        private void UpdateAxisFormat(OxyPlot.Axes.Axis axis, DateTime min, DateTime max, bool invalidate)
        {
            if(axis != null)
            {
                var diff = max - min;
                if (diff.Days > 60) axis.StringFormat = "MMMM.yyyy";
                else if (diff.Days > 1) axis.StringFormat = "dd.MM.yyyy";
                else if (diff.Hours > 2) axis.StringFormat = "HH:mm";
                else axis.StringFormat = "HH:mm:ss";

                if (invalidate) _chart.Model.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Reset button: restores the axes to their absolute limits, then sends those limits to the
        /// view model as the filter, followed by a value-only filter when a Y axis exists.
        /// </summary>
        public void OnClick(View v)
		{
            if (v.Id == Resource.Id.reset_scope)
            {
                var axisX = _chart.Model.DefaultXAxis;
                var axisY = _chart.Model.DefaultYAxis;
                ResetAllAxis();
                if (axisY != null)
                    ViewModel.CallFilter(DateTimeAxis.ToDateTime(axisX.AbsoluteMinimum), DateTimeAxis.ToDateTime(axisX.AbsoluteMaximum), axisY.AbsoluteMinimum, axisY.AbsoluteMaximum);
                else
                    ViewModel.CallFilter(DateTimeAxis.ToDateTime(axisX.AbsoluteMinimum), DateTimeAxis.ToDateTime(axisX.AbsoluteMaximum));
                _chart.InvalidatePlot(true);
                if (axisY != null)
                    ViewModel.CallFilter(axisY.AbsoluteMinimum, axisY.AbsoluteMaximum);
                _chart.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Acts only when the model holds at least one line series. Axis.Reset discards zoom and
        /// pan, so the actual range falls back to the configured limits before the caption is
        /// refreshed.
        /// </summary>
        private void ResetAllAxis()
        {
            if (_chart.Model.Series.FirstOrDefault(x => x is LineSeries) is LineSeries)
            {
                _chart.Model.DefaultXAxis.Reset();
                _chart.Model.DefaultYAxis.Reset();
                _chart.InvalidatePlot(true);
                CallDateRange(DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMinimum), DateTimeAxis.ToDateTime(_chart.Model.DefaultXAxis.ActualMaximum));
            }
        }

        /// <summary>
        /// Detaches the three plot model handlers attached in OnViewCreated; the interaction
        /// subscriptions are not changed here.
        /// </summary>
        public override void OnDestroyView()
        {
            _chart.Model.TouchDelta -= PlotModel_TouchDelta;
            _chart.Model.TouchCompleted -= Model_TouchCompleted;
            _chart.Model.TrackerChanged -= Model_TrackerChanged;
            base.OnDestroyView();
        }
        #region LOGIC
        private MvxRecyclerView _recyclerChannels;
        private PlotView _chart;
        private ImageView _resetScope;
        private TextView _dateText;
        private Tracker _tracker;
        /// <summary>
        /// Set by Model_TrackerChanged when a hit arrives and cleared by Model_TouchCompleted after
        /// the tracker is shown.
        /// </summary>
        private bool enableTracker = false;
        private IMvxInteraction<MultiNewCharDataInteraction> _interaction;
        private IMvxInteraction<bool> _callInteraction;
        /// <summary>
        /// Last non-null hit from TrackerChanged, passed to the tracker when a touch completes.
        /// </summary>
        private TrackerHitResult _trackerHitResult;
        #endregion
    }
}
