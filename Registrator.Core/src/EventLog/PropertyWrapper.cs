/*
 * Pairs a property identifier with the display text of its new value for journal messages.
 */
namespace Registrator.Core.EventLog
{
    public class PropertyWrapper<T>
    {
        public T Property { get; }

        public string Value { get; }

        public PropertyWrapper(T property, string value)
        {
            Property = property;
            Value = value;
        }
    }
}
