/*
 * Holds chart state: Y-axis limits, whether they are set, and a start value.
 */
namespace Registrator.Core.Managment {
    public interface IGraphManager {
                
        bool IsMaxMinYSetted { get; set; }

        double MaxY { get; set; }

        double MinY { get; set; }

        long Start { get; set; }
        
    }
    
}
