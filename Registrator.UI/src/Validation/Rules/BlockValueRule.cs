/*
 * Ignores the value; passes only while BlockValid is false, so setting it true makes the rule
 * fail.
 */
namespace Registrator.UI.Validation.Rules
{
    public class BlockValueRule : IValidationRule<double>
    {
        public string ValidationMessage => "Недопустимые символы";

        public bool BlockValid { get; set; }

        public bool Check(double value)
        {
            return !BlockValid;
        }
    }
}
