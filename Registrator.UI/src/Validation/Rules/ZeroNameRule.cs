/*
 * Passes when the string is neither null nor empty; a single character, even a space, is enough.
 */
namespace Registrator.UI.Validation.Rules
{
    public class ZeroNameRule: IValidationRule<string>
    {
        public string ValidationMessage => "Не может быть пустым";

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (value.Length < 1)
            {
                return false;
            }
            return true;
        }
    }
}
