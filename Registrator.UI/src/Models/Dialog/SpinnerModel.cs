/*
 * Keeps a list of selectable values, the current choice and a header for a picker bound to a view.
 * Add, AddRange, ReplaceAll and Clear change Items in place and then adjust SelectedItem and
 * IsEditable, so none of them raises an Items change notification. OpenDialog turns the list into
 * dialog rows and navigates to the picker, handing over this model. Close takes a chosen index,
 * selects that item and passes it on to the optional outer IDialogClose.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models.Spinner;
using System;
using System.Collections.Generic;
using System.Linq;
using Registrator.UI.ViewModels;

namespace Registrator.UI.Models.Dialog
{
    public class SpinnerModel<T> : MvxNotifyPropertyChanged, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;

        private SpinnerObject<T> _selectedItem;
        public SpinnerObject<T> SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                // A null assignment is replaced by a placeholder showing "----", so SelectedItem
                // stays non-null once constructed.
                _selectedItem = value ?? new SpinnerObject<T>(true, "----");
                RaisePropertyChanged(() => SelectedItem);
                RaisePropertyChanged(() => SelectedItem);

            }
        }

        private List<SpinnerObject<T>> _items;
        public List<SpinnerObject<T>> Items
        {
            get => _items;
            private set
            {
                if (Equals(_items, value)) return;
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        private string _header;
        public string Header
        {
            get => _header;
            set
            {
                if (string.Equals(_header, value, StringComparison.Ordinal))
                    return;

                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }
        IDialogClose _dialogClose;
        public SpinnerModel(ICustomNavigation navigationService, IDialogClose dialogClose = null, string header = "")
        {
            _navigationService = navigationService;
            SelectedItem = new SpinnerObject<T>(true, "----");
            Items = new List<SpinnerObject<T>>();
            _dialogClose = dialogClose;
                Header = header;
        }

        /// <summary>
        /// Same as the other constructor, except that the placeholder shows errorMsg instead of
        /// "----".
        /// </summary>
        public SpinnerModel(string errorMsg, ICustomNavigation navigationService, IDialogClose dialogClose = null, string header = "")
        {
            _navigationService = navigationService;
            SelectedItem = new SpinnerObject<T>(true, errorMsg);
            Items = new List<SpinnerObject<T>>();
            _dialogClose = dialogClose;
            Header = header;
        }

        public void Add(T value)
        {
            Items.Add(new SpinnerObject<T>(value));
            if (SelectedItem.Validate() == false)
            {
                SelectedItem = Items.First();
            }
            // A choice exists only with two or more items: the first Add gives Count 1 and false,
            // and the second gives true.
            IsEditable = Items.Count > 1;
        }
        public void AddRange(List<T> values)
        {
            foreach (T value in values)
            {
                Items.Add(new SpinnerObject<T>(value));
            }

            // The Count check covers an empty values list, where First would throw.
            if (SelectedItem.Validate() == false && Items.Count > 0)
            {
                SelectedItem = Items.First();
            }
            IsEditable = Items.Count > 1;
        }
        public void ReplaceAll(List<T> objects)
        {
            Items.Clear();
            // Resetting to the placeholder first means an empty objects list leaves the
            // placeholder selected and IsEditable false.
            SelectedItem = new SpinnerObject<T>(true, "----");
            foreach (T value in objects)
            {
                Items.Add(new SpinnerObject<T>(value));
            }

            if (Items.Count > 0)
            {
                SelectedItem = Items.First();
            }
            IsEditable = Items.Count > 1;
        }

        private IMvxCommand _openDialogCommand;

        public IMvxCommand OpenDialog => _openDialogCommand ?? (_openDialogCommand = new MvxRelayCommand(() =>
        {
            List<DialogSpinnerItemModel> items = new List<DialogSpinnerItemModel>();
            for (var index = 0; index < Items.Count; index++)
            {
                // Marks the row whose object is the current selection, compared with ==; row
                // indexes match positions in Items.
                if (SelectedItem == Items[index])
                {
                    items.Add(new DialogSpinnerItemModel(index, Items[index].ToString(), true));
                    continue;
                }
                items.Add(new DialogSpinnerItemModel(index, Items[index].ToString(), false));
            }
            _navigationService.Navigate<DialogSpinnerViewModel, DialogSpinnerModel>(new DialogSpinnerModel(Header, items, this));
        }, TimeSpan.FromSeconds(1)));

        public void Clear()
        {
            Items.Clear();
            SelectedItem = new SpinnerObject<T>(true, "----");
            IsEditable = false;
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value) return;
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public void Close(object result)
        {
            // result must be a boxed int indexing Items; for example, 1 selects the second item.
            // Any other value throws when cast or indexed.
            SelectedItem = Items[(int)result];
            RaisePropertyChanged(() => SelectedItem);
            // The outer receiver gets the SpinnerObject, not the index.
            if (_dialogClose != null)
            {
                _dialogClose.Close(this.SelectedItem);
            }
        }
    }
}
