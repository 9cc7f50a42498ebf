// Stands in for MvvmCross core (not served here): small working replacement of the command contract.
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// ICommand plus the parameterless forms the view models and views call.
    /// </summary>
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute();

        bool CanExecute();
    }
}
