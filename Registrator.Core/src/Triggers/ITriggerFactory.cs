/*
 * Returns int-valued change triggers for one key wrapper or an array of them; Clear reports a
 * DALResult.
 */
using Registrator.Core.Models;
using Registrator.DAL;

namespace Registrator.Core.Triggers
{
    public interface ITriggerFactory
    {
        ChangeTrigger<int> Get(TriggerKeyWrapper keyWrapper);

        ChangeTrigger<int>[] Get(params TriggerKeyWrapper[] keyWrappers);

        
        Registrator.DAL.DALResult Clear();
    }
}
