// Stands in for MvvmCross core (not served here): small working replacement of the property-change base class.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged / PropertyChanging synchronously on the caller's thread. "Main thread"
    /// work runs the action at once on the caller's thread; as in MvvmCross, an exception thrown by
    /// that action is caught and traced (unless maskExceptions is false), not passed back to the caller.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(GetPropertyName(property));
        }

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
        }

        public void RaisePropertyChanging<T>(T newValue, [CallerMemberName] string whichProperty = "")
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(whichProperty));
        }

        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            try
            {
                action();
            }
            catch (Exception e) when (maskExceptions)
            {
                Trace.TraceError("MvxNotifyPropertyChanged.InvokeOnMainThread: " + e);
            }
        }

        protected async Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                Trace.TraceError("MvxNotifyPropertyChanged.InvokeOnMainThreadAsync: " + e);
            }
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;

            if (body is MemberExpression member)
                return member.Member.Name;

            throw new ArgumentException("RaisePropertyChanged needs a property access expression, e.g. () => Name", nameof(property));
        }
    }
}
