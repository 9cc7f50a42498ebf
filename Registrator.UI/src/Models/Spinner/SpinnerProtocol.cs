/*
 * Wraps a Protocol member for a spinner and shows it by its name.
 */
using Registrator.Core.Models;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerProtocol
    {
        public Protocol Protocol;

        public SpinnerProtocol(Protocol protocol)
        {
            Protocol = protocol;
        }

        public override string ToString()
        {
            return Protocol.ToString("G");
        }
    }
}
