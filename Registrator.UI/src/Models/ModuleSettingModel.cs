/*
 * Represents one module row as bindable properties. Each setter returns early on an equal value,
 * so change notifications fire only on real changes. EditModule hands the row's Id to the
 * RecyclerItem field, which has to be assigned from outside before a click reaches it.
 */
using Registrator.UI.ViewModels;
using MvvmCross.ViewModels;

namespace Registrator.UI.Models
{
    public class ModuleSettingModel : MvxNotifyPropertyChanged
    {
        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private string _number;

        public string Number
        {
            get => _number;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // assigning null to a field that is still null raises no notification.
                if (string.Equals(_number, value)) return;
                _number = value;
                RaisePropertyChanged(() => Number);
            }
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _type;

        public string Type
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value)) return;
                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        private string _interface;

        public string Interface
        {
            get => _interface;
            set
            {
                if (string.Equals(_interface, value)) return;
                _interface = value;
                RaisePropertyChanged(() => Interface);
            }
        }

        private string _address;

        public string Address
        {
            get => _address;
            set
            {
                if (string.Equals(_address, value)) return;
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        private bool _isEditable;

        /// <summary>
        /// Like the other properties, this flag notifies only when it actually toggles, so repeated
        /// assignments of the same value cost nothing.
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value) return;
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public ModuleSettingModel()
        {
            
        }

        /// <summary>
        /// Passes only Id to OnClick; if RecyclerItem is still null, this call throws a
        /// NullReferenceException.
        /// </summary>
        public void EditModule()
        {
            RecyclerItem.OnClick(Id);
        }

        /// <summary>
        /// Public field that the empty constructor leaves null; it must be set after construction
        /// for EditModule to work.
        /// </summary>
        public IRecyclerItem RecyclerItem;
    }
}
