/*
 * Accepts a precision from 0 to 16 inclusive; negative values fail.
 */
namespace Registrator.UI.Validation.Rules
{
    class PrecisionParamRule : IValidationRule<int>
    {
        public string ValidationMessage => "Недопустимое значение";
        
        public bool Check(int value)
        {
            if (value < 0 || value > 16)
                return false;
            return true;
        }
    }
}
