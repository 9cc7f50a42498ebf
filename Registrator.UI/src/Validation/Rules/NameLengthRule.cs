/*
 * Accepts a non-empty name of at most MaxLength characters, 32 unless changed. MaxLength is a
 * public static field, so changing it affects every instance.
 */
namespace Registrator.UI.Validation.Rules
{
    internal class NameLengthRule : IValidationRule<string>
    {
        public string ValidationMessage => "Недопустимая длина";
        public static int MaxLength = 32;

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if ((value.Length > MaxLength) || value.Length < 1)
            {
                return false;
            }

            return true;
        }
    }
}
