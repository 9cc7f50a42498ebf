/*
 * Accepts a timeout from 100 to 100000 inclusive.
 */
namespace Registrator.UI.Validation.Rules
{
    class TimeOutRule : IValidationRule<uint>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(uint value)
        {
            if (value < 100 || value > 100000)
                return false;
            return true;
        }
    }
}
