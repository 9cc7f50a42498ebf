/*
 * A rule checks a value of type T; ValidationMessage describes a failed check.
 */
namespace Registrator.UI.Validation.Rules
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; }

        bool Check(T value);
    }
}
