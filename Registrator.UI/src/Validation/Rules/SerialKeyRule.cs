/*
 * Passes only when the value exactly equals the key given to the constructor, using case-sensitive
 * ordinal string comparison.
 */
namespace Registrator.UI.Validation.Rules
{
    public class SerialKeyRule : IValidationRule<string>
    {
        private string _coreSerialKey;

        public SerialKeyRule(string coreSerialKey)
        {
            _coreSerialKey = coreSerialKey;
        }

        public string ValidationMessage => "Неверное значение";

        public bool Check(string value)
        {
            return _coreSerialKey == value;
        }
    }
}
