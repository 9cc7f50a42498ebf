/*
 * Extends AddChannelForm with the Id of an existing channel, serialized as id, so an edit sends
 * every channel field plus which channel to change.
 */
using Newtonsoft.Json;

namespace Registrator.Core.Models.Managment
{
    public class EditChannelForm : AddChannelForm
    {
        #region -- Public properties --

        [JsonProperty("id")]
        public int Id { get; set; }

        #endregion -- Public properties --


        #region -- Init --

        /// <summary>
        /// Forwards all arguments but id to the base constructor in the same order; Id is assigned
        /// only after the base has set the rest.
        /// </summary>
        public EditChannelForm(int id, string name, int deviceId, int number, string parameterCode, bool isRecord,
            string hexColor, string measureType, double alarmMin, double alarmMax, double warningMin, double warningMax, 
            bool alarmMinEnable, bool alarmMaxEnable, bool warningMinEnable, bool warningMaxEnable)
            : base(name, deviceId, number, parameterCode, isRecord, hexColor, measureType, alarmMin, alarmMax, warningMin,
                  warningMax, alarmMinEnable, alarmMaxEnable, warningMinEnable, warningMaxEnable)
        {
            Id = id;
        }

        #endregion -- Init --
    }
}
