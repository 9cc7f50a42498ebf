using System.Text.RegularExpressions;

namespace Registrator.UI.Validation.Rules
{
    class IpAddressRule : IValidationRule<string>
    {
        public string ValidationMessage => "Недопустимый формат";

        /// <summary>
        /// Null fails. Each group may have one to three digits, and a match anywhere in the text is
        /// enough.
        /// </summary>
        public bool Check(string value)
        {
            if (value == null) return false;
            var text = value;
            var regex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
            var result = regex.Match(text);
            return result.Success;
        }
    }
}
