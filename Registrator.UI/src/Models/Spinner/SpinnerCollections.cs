/*
 * Keeps a spinner's items with a fallback. Collection returns the main list while it has entries;
 * when the main list is empty, it returns a list holding only a placeholder SpinnerObject that
 * carries the null message. Add, AddRange, ReplaceAll and Clear all change the main list and then
 * raise Collection, so bindings pick up the switch between the two lists. IsEditable follows the
 * main list's count through a handler attached in the constructor.
 */
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerCollections<T> : MvxNotifyPropertyChanged
    {
        private MvxObservableCollection<SpinnerObject<T>> _mainCollections;
        private MvxObservableCollection<SpinnerObject<T>> _reserveCollection;
        private SpinnerObject<T> _selected;
        private bool _isEditable;

        public MvxObservableCollection<SpinnerObject<T>> Collection
        {
            // For example, after Clear the count is 0, so the placeholder list is returned; after
            // one Add, the main list is returned.
            get => _mainCollections.Count != 0 ? _mainCollections : _reserveCollection;

            set
            {
                // Compares the new value with the list the getter returns, then replaces the main
                // list; the count handler stays on the list created by the constructor.
                if (Equals(Collection, value))
                    return;
                _mainCollections = value;
                RaisePropertyChanged(() => Collection);
                RaisePropertyChanged(() => Collection);
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value)
                    return;
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public SpinnerCollections(string nullMessage)
        {
            _mainCollections = new MvxObservableCollection<SpinnerObject<T>>();
            // The placeholder is built with isNull true, so its Validate returns false and its
            // ToString returns nullMessage.
            _reserveCollection = new MvxObservableCollection<SpinnerObject<T>>
            {
                new SpinnerObject<T>(true, nullMessage)
            };

            _selected = new SpinnerObject<T>();

            _mainCollections.CollectionChanged += (b, e) =>
                                                  {
                                                      // True only with two or more real items; one item or
                                                      // none gives false.
                                                      IsEditable = _mainCollections.Count > 1;
                                                  };
        }

        public void Add(T value)
        {
            _mainCollections.Add(new SpinnerObject<T>(value));
            RaisePropertyChanged(() => Collection);
        }

        public void AddRange(IEnumerable<SpinnerObject<T>> rangeObjects)
        {
            _mainCollections.AddRange(rangeObjects);
            RaisePropertyChanged(() => Collection);
        }

        /// <summary>
        /// Passing an empty list leaves the main list empty, so Collection falls back to the
        /// placeholder.
        /// </summary>
        public void ReplaceAll(List<T> objects)
        {
            _mainCollections.Clear();
            foreach (var s in objects)
            {
                _mainCollections.Add(new SpinnerObject<T>(s));
            }

            RaisePropertyChanged(() => Collection);
        }

        public void Clear()
        {
            _mainCollections.Clear();
            RaisePropertyChanged(() => Collection);
        }

        /// <summary>
        /// Returns the main list even when it is empty, whereas Collection would return the
        /// placeholder.
        /// </summary>
        public MvxObservableCollection<SpinnerObject<T>> GetMainCollection()
        {
            return _mainCollections;
        }
    }
}
