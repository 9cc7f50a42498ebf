/*
 * Accepts a register address from 0 to 65535 inclusive, the range of an unsigned 16-bit value.
 */
namespace Registrator.UI.Validation.Rules
{
    internal class AddressRegisterRule:IValidationRule<int>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(int value)
        {
            if (value >=0 && value <=65535)
                return true;
            return false;
        }
    }
}
