/*
 * Models for the filter dialog. DialogFilterModel carries the filter type, each filter value
 * mapped to its selected flag, the close callback and a system flag. DialogFilterItemModel is one
 * bindable row. A change made through IsSelected tells the row's IRecyclerItem, passing the row's
 * IsAll flag and the new value. SetSelected changes the flag and updates bindings without calling
 * the recycler item.
 */
using Registrator.Core.EventLog;
using Registrator.UI.ViewModels;
using System.Collections.Generic;

namespace Registrator.UI.Models.Dialog
{
    public class DialogFilterItemModel : MvvmCross.ViewModels.MvxNotifyPropertyChanged
    {
        private object _title;
        private bool _isSelected;

        public IRecyclerItem _recyclerItem;

        public int Number { get; }

        public bool IsAll { get; }

        public bool IsVisibility { get; }

        public object Title
        {
            get => _title;
            set
            {
                if (Equals(_title, value))
                    return;
                _title = value;
                // ShowTitle is derived from Title, so bindings to it are told as well.
                RaisePropertyChanged(() => ShowTitle);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Title);
            }
        }

        public string ShowTitle
        {
            get
            {
                // Event categories and types are shown through LocalizeWorker; any other title is
                // shown with its own ToString.
                switch (Title)
                {
                    case EventCategory category:
                        return LocalizeWorker.GetLocale(category);
                    case EventType type:
                        return LocalizeWorker.GetLocale(type);
                    default:
                        return Title.ToString();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // The pair sent is (IsAll, new value), so the receiver can tell the "all" row
                // apart from an ordinary one.
                _recyclerItem?.OnClick(new KeyValuePair<bool, bool>(IsAll, value));
            }
        }

        public DialogFilterItemModel(int number, object title, bool isSelected, IRecyclerItem recyclerItem, bool isAll = false, bool isSystem = false)
        {
            // IsSelected is set before _recyclerItem is assigned, so building a row never calls
            // OnClick.
            IsAll = isAll;
            Title = title;
            IsSelected = isSelected;
            Number = number;
            _recyclerItem = recyclerItem;
            // A row is hidden only when it is a system entry and not the "all" row; for example,
            // isAll false with isSystem true gives false.
            IsVisibility = isAll || !isSystem;
        }

        /// <summary>
        /// Goes through the setter, so the recycler item is told about the toggle.
        /// </summary>
        public void SelectCommand()
        {
            IsSelected = !IsSelected;
        }

        /// <summary>
        /// Bypasses the setter: bindings update, but the recycler item is not called and no
        /// equality check is made.
        /// </summary>
        public void SetSelected(bool select)
        {
            _isSelected = select;
            RaisePropertyChanged(() => IsSelected);
        }
    }

    public class DialogFilterModel
    {
        public FilterType Type { get; }

        public IDialogClose DialogClose { get; }

        /// <summary>
        /// Each filter value is mapped to whether it is currently selected.
        /// </summary>
        public Dictionary<object, bool> FilterItems { get; }

        public bool IsSystem { get; }

        public DialogFilterModel(FilterType type, Dictionary<object, bool> filterItems, IDialogClose dialogClose, bool isSystem = false)
        {
            Type = type;
            FilterItems = filterItems;
            DialogClose = dialogClose;
            IsSystem = isSystem;
        }
    }
}
