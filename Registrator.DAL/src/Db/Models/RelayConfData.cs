/*
 * Describes one relay configuration row: relay number, owning device and channel, a text
 * expression, a parameter code and a register address. It serializes to JSON with snake_case keys
 * and maps to a SQLite table indexed on channel, device and number. Copies go through the
 * id-taking constructor, IsEqual compares Id as well, and Set leaves Id unchanged.
 */
using Newtonsoft.Json;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class RelayConfData : BaseIntConfData, IRelayConfData
    {
        [JsonProperty("channel_id")]
        [IndexedAttribute]
        public int ChannelId { get; set; }
        [JsonProperty("device_id")]
        [IndexedAttribute]
        public int DeviceId { get; set; }
        [JsonProperty("number")]
        [IndexedAttribute]
        public byte Number { get; set; }
        [JsonProperty("expression")]
        public string Expression { get; set; }
        [JsonProperty("param_code")]
        public string ParamCode { get; set; }
        [JsonProperty("register_address")]
        public int RegisterAddress { get; set; }

        /// <summary>
        /// Set to -1 to match the optional parameter default of the other constructors, so every
        /// relay built without an address reads -1.
        /// </summary>
        public RelayConfData() { RegisterAddress = -1; }

        /// <summary>
        /// The source RegisterAddress is passed explicitly, so the -1 default does not apply to
        /// copies.
        /// </summary>
        public RelayConfData(IRelayConfData relay) :this(
            relay.Id,
            relay.ChannelId,
            relay.DeviceId,
            relay.Number,
            relay.Expression,
            relay.ParamCode,
            relay.RegisterAddress
            ){ }

        public RelayConfData(int id, int channelId, int deviceId, byte number, string expression, string paramCode,int registerAddress=-1):base(id) {
            ChannelId = channelId;
            DeviceId = deviceId;
            Number = number;
            ParamCode = paramCode;
            Expression = expression;
            RegisterAddress = registerAddress;
        }
        /// <summary>
        /// Without an id, the implicit base() call is used.
        /// </summary>
        public RelayConfData( int channelId, int deviceId, byte number, string expression, string paramCode,int registerAddress=-1) {
            ChannelId = channelId;
            DeviceId = deviceId;
            Number = number;
            ParamCode = paramCode;
            Expression = expression;
            RegisterAddress = registerAddress;
        }

        public bool IsEqual(IRelayConfData userData) => 
            Id == userData.Id
            && ChannelId == userData.ChannelId
            && DeviceId == userData.DeviceId
            && Number == userData.Number
            && ParamCode == userData.ParamCode
            && RegisterAddress == userData.RegisterAddress
            && Expression== userData.Expression;

        public void Set(IRelayConfData relay)
        {
            ChannelId= relay.ChannelId;
            DeviceId= relay.DeviceId;
            Number = relay.Number;
            Expression = relay.Expression;
            ParamCode = relay.ParamCode;
            RegisterAddress = relay.RegisterAddress;
        }
    }
}
