/*
 * Passes when the checked value equals the current Value of the password object given at
 * construction, so the comparison reads that password at check time.
 */
namespace Registrator.UI.Validation.Rules
{
    public class RepeatPasswordRule : IValidationRule<string>
    {
        private readonly ValidationObject<string> _password;

        public RepeatPasswordRule(ValidationObject<string> password)
        {
            _password = password;
        }

        public string ValidationMessage => "Пароли не совпадают";
        public bool Check(string value)
        {
            return _password.Value == value;
        }
    }
}
