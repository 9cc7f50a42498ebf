/*
 * Accepts a non-empty string of at most 40 characters; null and empty fail, and so do 41
 * characters.
 */
namespace Registrator.UI.Validation.Rules
{
    public class Length40Rule : IValidationRule<string>
    {
        public string ValidationMessage => "Недопустимая длина";

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (value.Length > 40)
            {
                return false;
            }

            return true;
        }
    }
}
