/*
 * Immutable Y-axis limits and start value for a graph.
 */
namespace Registrator.Core.Models
{
    public class GraphSettings
    {
        public bool IsMaxMinYSetted { get; }
        public double MinY { get; }
        /// <summary>
        /// The 100 initializer is always overwritten, since the only constructor assigns MaxY.
        /// </summary>
        public double MaxY { get; } = 100;
        public long Start { get; }

        public GraphSettings(bool isMaxMinYSetted, double minY, double maxY, long start)
        {
            IsMaxMinYSetted = isMaxMinYSetted;
            MinY = minY;
            MaxY = maxY;
            Start = start;
        }
    }
}
