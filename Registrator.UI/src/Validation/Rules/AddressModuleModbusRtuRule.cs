/*
 * Accepts a Modbus RTU module address only from 1 to 255 inclusive; 0 and 256 fail.
 */
namespace Registrator.UI.Validation.Rules
{
    class AddressModuleModbusRtuRule:IValidationRule<uint>
    {
        public string ValidationMessage => "Недопустимое значение";

        public bool Check(uint value)
        {
            if (value < 1 || value > 255)
                return false;
            return true;
        }
    }
}
