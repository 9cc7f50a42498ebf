/*
 * An OxyPlot line series that draws through DrawClippedLine with an Aliased switch, on by default.
 * It reuses one point buffer across renders rather than allocating a new one each time.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace Registrator.Droid.Fragments
{
    public class FastLineSeries : LineSeries
    {
        public bool Aliased { get; set; } = true;

        private List<ScreenPoint> outputBuffer;

        protected override void RenderLine(IRenderContext rc, OxyRect clippingRect,
            IList<ScreenPoint> pointsToRender)
        {
            double[] actualDashArray = ActualDashArray;
            // The buffer is created once, sized to the point count of the first render; the List
            // grows by itself if later renders have more points.
            if (outputBuffer == null)
            {
                outputBuffer = new List<ScreenPoint>(pointsToRender.Count);
            }
            // The minimum segment length is squared because DrawClippedLine compares it against
            // squared distances between points.
            rc.DrawClippedLine(clippingRect, pointsToRender, MinimumSegmentLength * MinimumSegmentLength,
                GetSelectableColor(ActualColor), StrokeThickness, actualDashArray, LineJoin, Aliased, outputBuffer);
        }
    }
}
