/*
 * Wraps a SerialSetup member for a spinner, which shows it through LocalizeWorker.
 */
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerSerialSetup
    {
        public SerialSetup SerialSetup;

        public SpinnerSerialSetup(SerialSetup serialSetup)
        {
            SerialSetup = serialSetup;
        }

        public override string ToString()
        {
            return LocalizeWorker.GetLocale(SerialSetup);
        }

        public static List<SpinnerSerialSetup> GetSerialSetupList()
        {
            // Builds one wrapper per SerialSetup member, in the order Enum.GetValues returns them.
            return System.Enum.GetValues(typeof(SerialSetup)).Cast<SerialSetup>()
                       .Select(x => new SpinnerSerialSetup(x))
                       .ToList();
        }
    }
}
