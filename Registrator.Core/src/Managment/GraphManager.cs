/*
 * Holds a graph's Y range and start value. MaxY starts at 100 and MinY at 0.
 */
using Registrator.Core.Models;

namespace Registrator.Core.Managment
{
    public class GraphManager : IGraphManager
    {
        public bool IsMaxMinYSetted { get; set; }
        public double MaxY { get; set; } = 100;
        public double MinY { get; set; }
        public long Start { get; set; }
    }
}
