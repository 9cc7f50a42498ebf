/*
 * Accepts a non-null password of 3 to 65 characters inclusive; empty and two-character passwords
 * fail.
 */
namespace Registrator.UI.Validation.Rules
{
    public class PasswordRule : IValidationRule<string>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(string value)
        {
            if (value == null) 
                return false;

            if (value.Length >= 3 && value.Length <= 65)
                return true;

            return false;
        }
    }
}
