/*
 * Accepts a period from 10 to 600 inclusive, matching the message text.
 */
namespace Registrator.UI.Validation.Rules
{
    public class RequestPeriodRule : IValidationRule<int>
    {
        public string ValidationMessage => "Не менее 10 и не более 600";

        public bool Check(int value)
        {
            if (value > 600 || value < 10)
                return false;
            return true;
        }
    }
}
