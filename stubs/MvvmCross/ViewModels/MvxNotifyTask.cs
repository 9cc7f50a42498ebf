// Stands in for MvvmCross core (not served here): small working replacement of the bindable task wrapper.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Starts the task at once and keeps its outcome: a failure is held in Exception (not thrown),
    /// and PropertyChanged tells a bound view when the task has finished.
    /// </summary>
    public sealed class MvxNotifyTask : INotifyPropertyChanged
    {
        private MvxNotifyTask(Task task)
        {
            Task = task;
            _ = Watch(task);
        }

        public static MvxNotifyTask Create(Func<Task> asyncAction)
        {
            Task task;
            try
            {
                task = asyncAction();
            }
            catch (Exception e)
            {
                task = Task.FromException(e);
            }

            return new MvxNotifyTask(task);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The wrapped task.</summary>
        public Task Task { get; }

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;

        public bool IsFaulted => Task.IsFaulted;

        public Exception Exception => Task.Exception?.InnerException;

        private async Task Watch(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // Kept in Task.Exception and read through Exception/IsFaulted.
            }

            var handler = PropertyChanged;
            if (handler == null)
                return;

            handler(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            handler(this, new PropertyChangedEventArgs(nameof(IsNotCompleted)));
            handler(this, new PropertyChangedEventArgs(task.IsFaulted ? nameof(IsFaulted) : nameof(IsSuccessfullyCompleted)));
            if (task.IsFaulted)
                handler(this, new PropertyChangedEventArgs(nameof(Exception)));
        }
    }
}
