/*
 * Pairs a localized name table with a parameter code; the spinner shows the text that
 * LocalizeWorker picks from the table.
 */
using System.Collections.Generic;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerRelayOutput
    {
        public Dictionary<string, string> Name { get; set; }

        public string ParameterCode { get; set; }

        public SpinnerRelayOutput(Dictionary<string, string> name, string parameterCode)
        {
            Name = name;
            ParameterCode = parameterCode;
        }

        public override string ToString()
        {
            return LocalizeWorker.GetLocale(Name);
        }
    }
}
