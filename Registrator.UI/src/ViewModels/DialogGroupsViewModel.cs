using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
	public class DialogGroupsViewModel : MvxViewModel<IDialogClose>, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
    
        private readonly IGroupManager _manager;
        private string _actualGroupName;
        private MvxObservableCollection<DialogGroupModel> _groups;
        private List<GroupChannel> _groupChannels;
        private IDialogClose _dialogClose;

        public string ActualGroupName
        {
            get => _actualGroupName;
            set
            {
                if (string.Equals(_actualGroupName, value, StringComparison.Ordinal))
                    return;
                _actualGroupName = value;
                RaisePropertyChanged(() => ActualGroupName);
            }
        }

        public MvxObservableCollection<DialogGroupModel> Groups
        {
            get => _groups;
            set
            {
                if (Equals(_groups, value))
                    return;
                _groups = value;
                RaisePropertyChanged(() => Groups);
            }
        }

        public DialogGroupsViewModel(IGroupManager manager, ICustomNavigation navigationService)
        {
            _manager = manager;
            _navigationService = navigationService;
            Groups = new MvxObservableCollection<DialogGroupModel>();
            _groupChannels = new List<GroupChannel>();
        }

        public override void Prepare(IDialogClose parameter)
        {
            _dialogClose = parameter;
        }

        public override async Task Initialize()
        {
            _groupChannels = _manager.GetAll();

            var actualGroup = _manager.ActualGroup;
            if (actualGroup != null)
                ActualGroupName = actualGroup.Name;

            foreach (var groupChannel in _manager.GetAll())
            {
                Groups.Add(new DialogGroupModel(groupChannel.Id, groupChannel.Name, groupChannel.IsEditable, this));
            }
        }

        public void AddGroupCommand()
        {
            _navigationService.Close(this);
            _navigationService.Navigate<GroupEditViewModel, int>(0);
        }
        public void OnClick(object arg)
        {
            if (arg is int a)
            {
                _manager.ActualGroup = _groupChannels.Find(x => x.Id == a);
                _dialogClose.Close(a);
                _navigationService.Close(this);
            }

            if (arg is KeyValuePair<bool, int> b)
            {
                if (b.Key)
                {
                    _navigationService.Close(this);
                    _navigationService.Navigate<GroupEditViewModel, int>(b.Value);
                }
            }
        }
    }

    public class DialogGroupModel : MvxNotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private bool _isEditable;
        private IRecyclerItem _recyclerItem;

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged(() => Name);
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
            }
        }

        public IRecyclerItem IRecyclerItem
        {
            get => _recyclerItem;
            set
            {
                if (Equals(_recyclerItem, value))
                    return;
                _recyclerItem = value;
                RaisePropertyChanged(() => IRecyclerItem);
            }
        }
        
        public DialogGroupModel(int id, string name, bool isEditable, IRecyclerItem recyclerItem)
        {
            Id = id;
            Name = name;
            IsEditable = isEditable;
            IRecyclerItem = recyclerItem;
        }

        public void SelectCommand()
        {
            IRecyclerItem.OnClick(Id);
        }

        public void EditCommand()
        {
            var dict = new KeyValuePair<bool, int>(true, Id);
            IRecyclerItem.OnClick(dict);
        }
    }
	
}
