/*
 * Bindable row model for a file list entry. The name, full name, image resource id and colour
 * notify views on change. Select hands the item to the IRecyclerItem given at construction, which
 * decides what a click does.
 */
using Registrator.UI.ViewModels;
using System;
using MvvmCross.ViewModels;

namespace Registrator.UI.Models
{
    public class FileItemModel : MvxNotifyPropertyChanged
    {
        public FileItemModel(string fullName, string name, int fileImageResourceId, IRecyclerItem recyclerItem)
        {
            FullName = fullName;
            Name = name;
            FileImageResourceId = fileImageResourceId;
            this._recyclerItem = recyclerItem;
            // Color starts as a fixed colour string; other code can replace it later through the
            // setter, which notifies the view.
            Color = "#00FFFFFF";
        }


        private string _fullName;

        public string FullName
        {
            get => _fullName;
            set
            {
                // Ordinal comparison means strings that differ only in case still count as a
                // change and raise a notification.
                if (string.Equals(_fullName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fullName = value;
                RaisePropertyChanged(() => FullName);
            }
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private int _fileImageResourceId;

        public int FileImageResourceId
        {
            get => _fileImageResourceId;
            set
            {
                if (_fileImageResourceId == value)
                {
                    return;
                }

                _fileImageResourceId = value;
                RaisePropertyChanged(() => FileImageResourceId);
            }
        }

        private string _color;

        public string Color
        {
            get => _color;
            set
            {
                if (string.Equals(_color, value, StringComparison.Ordinal))
                {
                    return;
                }
                _color = value;
                RaisePropertyChanged(() => Color);
            }
        }

        /// <summary>
        /// Passes this instance, so the handler receives the exact row that was clicked and can
        /// read or set its properties.
        /// </summary>
        public void Select()
        {
            this._recyclerItem.OnClick(this);
        }

        /// <summary>
        /// Set once in the constructor; if it is null, Select throws a NullReferenceException.
        /// </summary>
        private readonly IRecyclerItem _recyclerItem;
    }
}
