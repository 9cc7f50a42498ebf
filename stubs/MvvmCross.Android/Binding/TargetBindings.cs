// Stands in for MvvmCross.Binding.Bindings.Target (MvvmCross's binding layer, not served here): the bases
// of the project's custom target bindings. A binding sets its view from a value (SetValue) and, for a
// two-way binding, reports what the user changed through ValueChanged (FireValueChanged).
using System;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }

        MvxBindingMode DefaultMode { get; }

        /// <summary>Raised with the view's new value when the view changes (two-way bindings).</summary>
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        void SetValue(object value);

        void SubscribeToEvents();
    }

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        /// <summary>The view the binding sets.</summary>
        protected object Target { get; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object value);

        public virtual void SubscribeToEvents()
        {
        }

        protected virtual void FireValueChanged(object newValue)
        {
            ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    /// <summary>SetValue hands the value and the view to SetValueImpl; a binding whose view is gone sets nothing.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
            {
                return;
            }

            SetValueImpl(target, value);
        }

        protected abstract void SetValueImpl(object target, object value);
    }
}
