/*
 * Accepts a call interval from 10 to 600 inclusive; values outside that range fail.
 */
namespace Registrator.UI.Validation.Rules
{
    class IntervalCallRule : IValidationRule<int>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(int value)
        {
            if (value > 600 || value < 10)
                return false;
            return true;
        }
    }
}
