/*
 * Accepts a port from 1 to 10000 inclusive; 0 fails.
 */
namespace Registrator.UI.Validation.Rules
{
    class PortRule : IValidationRule<uint>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(uint value)
        {
            if (value < 1 || value > 10000)
                return false;
            return true;

        }
    }
}
