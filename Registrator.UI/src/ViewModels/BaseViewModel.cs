/*
 * Base for view models: derived classes call gp with prepared event args to raise PropertyChanged
 * to any subscribers.
 */
using System.ComponentModel;

namespace Registrator.UI.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel()
        {

        }

        protected void gp(PropertyChangedEventArgs eventArgs)
        {
            // With no handlers attached, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
