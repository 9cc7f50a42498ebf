/*
 * Accepts a multiplier from 0.0001 to 10000 inclusive; zero and negative values fail.
 */
namespace Registrator.UI.Validation.Rules
{
    class MultiplierParamRule:IValidationRule<double>
    {
        public string ValidationMessage => "Недопустимое значение";
        
        public bool Check(double value)
        {
            if (value < 0.0001 || value > 10000)
                return false;
            return true;
        }
    }
}
