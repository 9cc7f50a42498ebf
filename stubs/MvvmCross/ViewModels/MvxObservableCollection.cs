// Stands in for MvvmCross core (not served here): small working replacement of the observable collection with AddRange.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds every item, then tells observers once (a Reset) instead of once per item.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            foreach (var item in items)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
