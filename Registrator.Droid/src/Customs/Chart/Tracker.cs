/*
 * Draws an OxyPlot tracker: dashed horizontal and vertical lines through a hit data point, plus a
 * bordered label with the point's time and a value formatted by the caller. ShowTracker replaces
 * all annotations of the PlotModel with these three and subscribes to AxisChanged on both default
 * axes. Any axis change then calls HideTracker, which clears the annotations, redraws and
 * unsubscribes.
 */
namespace Registrator.Droid.Customs.Chart
{
    using OxyPlot;
    using OxyPlot.Annotations;
    using OxyPlot.Axes;
    using System;
    using Color = OxyPlot.OxyColor;

    /// <summary>
    /// Добавляет интерактивную подсказку на график
    /// </summary>
    public class Tracker
    {
        /// <summary>
        /// The model whose annotations and axis events this tracker changes.
        /// </summary>
        private PlotModel plotModel;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Tracker"/> класс.
        /// </summary>
        /// <param name="plotModel">Модель графика</param>
        public Tracker(PlotModel plotModel)
        {
            this.plotModel = plotModel;
        }

        /// <summary>
        /// Действие, которое происходит при изменении оси DefaultXAxis графика
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Событие</param>
        private void DefaultXAxis_AxisChanged(object sender, EventArgs e)
        {
            // This handler is attached to both default axes, so a change on either one removes the
            // tracker.
            HideTracker();
        }

        /// <summary>
        /// Отображает подсказку
        /// </summary>
        /// <param name="trackerHitResult">Точка</param>
        /// <param name="YValueConverter">Конвертер</param>
        public void ShowTracker(TrackerHitResult trackerHitResult, Func<TrackerHitResult, string> YValueConverter)
        {
            if (trackerHitResult == null)
            {
                return;
            }

            double x = trackerHitResult.DataPoint.X;
            double y = trackerHitResult.DataPoint.Y;
            double xs = trackerHitResult.Position.X;
            double ys = trackerHitResult.Position.Y;
            Axis yaxis = plotModel.DefaultXAxis;
            string result = YValueConverter(trackerHitResult);

            // The label shows the X value as a time in HH:mm:ss, then " : " and the converter's
            // text. The X value is read as a DateTimeAxis value.
            string str = (DateTimeAxis.ToDateTime(x).ToString("HH:mm:ss") + " : " + result);

            // The cast to int truncates, so this compares the fractional part of Index with 0.5.
            // Index 3.2 gives 0.2 and is drawn; Index 3.7 gives 0.7 and nothing is shown.
            if (Math.Abs((int)trackerHitResult.Index - trackerHitResult.Index) > 0.5)
            {
                return;
            }

            var horizontalLine = new LineAnnotation
            {
                X = x,
                Y = y,
                YAxisKey = yaxis.Key,
                Layer = AnnotationLayer.AboveSeries,
                Color = Color.FromArgb(255, 0, 0, 0),
                LineStyle = OxyPlot.LineStyle.Dash,
                Type = LineAnnotationType.Horizontal
            };

            var verticalLine = new LineAnnotation
            {
                X = x,
                Y = y,
                YAxisKey = yaxis.Key,
                Layer = AnnotationLayer.AboveSeries,
                Color = Color.FromArgb(255, 0, 0, 0),
                LineStyle = OxyPlot.LineStyle.Dash,
                Type = LineAnnotationType.Vertical
            };

            var label = new BorderTextAnnotation()
            {
                Text = str,
                YAxisKey = yaxis.Key,
                X = xs,
                Y = ys,
                FontSize = 14,
                TextColor = Color.FromArgb(255, 0, 0, 0),
            };

            // Clearing first removes a previous tracker, and also any other annotation on the
            // model.
            plotModel.Annotations.Clear();
            plotModel.Annotations.Add(horizontalLine);
            plotModel.Annotations.Add(verticalLine);
            plotModel.Annotations.Add(label);
            // Passing false redraws the plot without updating the series data.
            plotModel.InvalidatePlot(false);

            plotModel.DefaultXAxis.AxisChanged += this.DefaultXAxis_AxisChanged;
            plotModel.DefaultYAxis.AxisChanged += this.DefaultXAxis_AxisChanged;
        }

        /// <summary>
        /// Скрывает подсказку
        /// </summary>
        public void HideTracker()
        {
            // The whole body sits in a catch-all, so HideTracker never throws to its caller.
            try
            {
                plotModel?.Annotations.Clear();
                plotModel?.InvalidatePlot(false);
                plotModel.DefaultXAxis.AxisChanged -= this.DefaultXAxis_AxisChanged;
                plotModel.DefaultYAxis.AxisChanged -= this.DefaultXAxis_AxisChanged;
            }
            catch (Exception)
            {
            }
        }
    }
}
