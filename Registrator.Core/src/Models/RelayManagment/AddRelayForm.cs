/*
 * Links a channel, device and parameter code to an Expression; the properties carry no JSON
 * attributes.
 */
namespace Registrator.Core.Models.RelayManagment
{
    public class AddRelayForm
    {
        public int ChannelId { get; set; }

        public int DeviceId { get; set; }

        public string ParameterCode { get; set; }

        public Expression Expression { get; set; }
    }
}
