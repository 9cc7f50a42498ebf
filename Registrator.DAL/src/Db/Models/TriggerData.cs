/*
 * Stores a named integer trigger value. Key is unique in the SQLite table, so two triggers with
 * the same key cannot both be stored.
 */
using Newtonsoft.Json;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class TriggerData : BaseData<int>, ITriggerData
    {
        [JsonProperty("key")]
        [UniqueAttribute]
        public string Key { get; set; }
        [JsonProperty("value")]
        public int Value { get; set; }

        public TriggerData() : base() { }
        public TriggerData(string key, int value) : base()
        {
            Key = key;
            Value = value;
        }
        public TriggerData(ITriggerData triggerData) : base(triggerData.Id)
        {
            Set(triggerData);
        }

        /// <summary>
        /// Id is compared here but Set does not copy it, so a row updated with Set stays unequal to
        /// a source with another Id.
        /// </summary>
        public bool IsEqual(ITriggerData trigger) => Id == trigger.Id && Key == trigger.Key && Value == trigger.Value;

        public void Set(ITriggerData trigger)
        {
            Key = trigger.Key;
            Value = trigger.Value;
        }
    }
}
