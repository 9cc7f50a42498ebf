// Jalmenex.Base.Graph: the maker's base library's chart point thinning, written here from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalmenex.Base.Graph
{
    public interface IGraphPoint
    {
        long X { get; }
        double Y { get; }
    }

    public interface IGraphPointFilter
    {
        IList<IGraphPoint> Filter(IGraphPoint[] points, DateTime begin, DateTime end, double minY, double maxY);
        Task<IList<IGraphPoint>> FilterAsync(IGraphPoint[] points, DateTime begin, DateTime end, double minY, double maxY);
    }

    /// <summary>
    /// Thins a time series for a chart of the given size: the points of the time window are split
    /// into columns of <c>pixelStep</c> pixels, and each column keeps its first, lowest and highest
    /// point (only the first where they differ by less than one pixel of height), never more than
    /// <c>maxPoints</c> columns. The kept points are the given instances, in time order.
    /// </summary>
    public class GraphPointFilter : IGraphPointFilter
    {
        private readonly int columns;
        private readonly int height;

        public GraphPointFilter(int pixelStep, int width, int height, int maxPoints)
        {
            columns = Math.Max(1, Math.Min(width / Math.Max(1, pixelStep), maxPoints));
            this.height = Math.Max(1, height);
        }

        public IList<IGraphPoint> Filter(IGraphPoint[] points, DateTime begin, DateTime end, double minY, double maxY)
        {
            var result = new List<IGraphPoint>();
            long from = begin.Ticks, span = Math.Max(1, end.Ticks - from);
            double pixel = Math.Abs(maxY - minY) / height;
            int column = -1;
            IGraphPoint first = null, low = null, high = null;
            foreach (var point in points)
            {
                if (point.X < begin.Ticks || point.X > end.Ticks)
                    continue;
                int c = (int)Math.Min(columns - 1, (point.X - from) * columns / span);
                if (c != column)
                {
                    Flush(result, first, low, high, pixel);
                    column = c;
                    first = low = high = point;
                }
                else if (!double.IsNaN(point.Y))
                {
                    if (double.IsNaN(low.Y) || point.Y < low.Y) low = point;
                    if (double.IsNaN(high.Y) || point.Y > high.Y) high = point;
                }
            }
            Flush(result, first, low, high, pixel);
            return result;
        }

        public Task<IList<IGraphPoint>> FilterAsync(IGraphPoint[] points, DateTime begin, DateTime end, double minY, double maxY) =>
            Task.Run(() => Filter(points, begin, end, minY, maxY));

        private static void Flush(List<IGraphPoint> result, IGraphPoint first, IGraphPoint low, IGraphPoint high, double pixel)
        {
            if (first == null)
                return;
            result.Add(first);
            if (Math.Abs(high.Y - low.Y) < pixel)
                return;
            var second = low.X <= high.X ? low : high;
            var third = ReferenceEquals(second, low) ? high : low;
            if (!ReferenceEquals(second, first)) result.Add(second);
            if (!ReferenceEquals(third, first)) result.Add(third);
        }
    }
}
