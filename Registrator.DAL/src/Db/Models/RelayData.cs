/*
 * Stores one time-stamped relay state as a numeric data item linked to a relay by RelayId. Time,
 * value and error code live in the base item, and Set copies RelayId before handing the rest to
 * the base.
 */
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class RelayData : BaseDataItem<long, double>, IRelayData {

        [IndexedAttribute]
        public int RelayId { get; set; }

        public RelayData() :base() {
            DateTime = 0;
        }

        public RelayData(int id, long dateTime, double value, short errorCode = 0) : base(dateTime,value,errorCode) {
            RelayId = id;
        }

        /// <summary>
        /// true is stored as 1.0 and false as 0.0, so a bool state compares equal to the double 1
        /// or 0.
        /// </summary>
        public RelayData(int id, long dateTime, bool value, short errorCode = 0) : base(dateTime, (value? 1:0), errorCode) {
            RelayId = id;
        }

        public RelayData(long record_id, int id, long dateTime, bool value, short errorCode = 0) : base(dateTime, (value ? 1 : 0), errorCode)
        {
            RelayId = id;
            Id = record_id;
        }


        public RelayData(IRelayData relayData):base(relayData.Id ) {
            Set(relayData);
        }

        public bool IsEqual(IRelayData relayData) {
            return RelayId==relayData.RelayId
                && DateTime == relayData.DateTime
                && Value == relayData.Value
                && ErrorCode == relayData.ErrorCode;
        }

        public void Set(IRelayData relayData) {
            RelayId = relayData.RelayId;
            base.Set(relayData);
        }
    }
}
