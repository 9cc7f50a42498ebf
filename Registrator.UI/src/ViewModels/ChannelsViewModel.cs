/*
 * Shows channels on the main page. For a non-editable group it builds a numbered list of up to 32
 * slots, where unused numbers are empty placeholders; for an editable group it shows only that
 * group's channels. Channels reload each time the view appears. While the view is visible, the
 * facade's OnChannelsUpdated event patches existing rows in place. UpdateAdapterInteraction raises
 * true after a load and false after an in-place update. Tapping a slot opens the channel view, or
 * for an empty slot runs the input-module checks and opens the editor with a new default channel.
 * Close handles both the "not_module" answer and the int result from the group picker.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class ChannelsViewModel : MvxViewModel, IRecyclerItem, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IGroupManager _groupManager;

        private int _value;
        public int Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        private bool _isLoadingData;
        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            private set
            {
                if (_isLoadingData == value)
                {
                    return;
                }
                _isLoadingData = value;
                // Also notifies SelectGroupCommand, so bindings re-read the command whose action
                // ignores taps while loading.
                RaisePropertyChanged(() => SelectGroupCommand);
                RaisePropertyChanged(() => IsLoadingData);
            }
        }

        private List<ChannelModel> _channels;
        public List<ChannelModel> Channels
        {
            get { return _channels; }
            set
            {
                if (Equals(_channels,value))
                {
                    return;
                }
                _channels = value;
                RaisePropertyChanged(() => Channels);
            }
        }

        private string _actualGroupName;

        public string ActualGroupName
        {
            get => _actualGroupName;
            set
            {
                if (string.Equals(_actualGroupName, value, StringComparison.Ordinal)) return;
                _actualGroupName = value;
                RaisePropertyChanged(() => ActualGroupName);
            }
        }

        public IMvxInteraction<bool> UpdateAdapterInteraction => _updateAdapterInteraction;
        private MvxInteraction<bool> _updateAdapterInteraction = new MvxInteraction<bool>();
        private IManagmentFacade _managment;
        /// <summary>
        /// Stops a second subscription when ViewAppeared runs again before ViewDisappearing.
        /// </summary>
        private bool _isSubscribe;

        public ChannelsViewModel(ICustomNavigation navigationService, IManagmentFacade managment , IGroupManager groupManager)
        {
            _navigationService = navigationService;
            _managment = managment;
            _groupManager = groupManager;
            Channels = new List<ChannelModel>();
        }

        public override async Task Initialize()
        {
            // Requires _groupManager.ActualGroup to be set when the view model is initialized.
            ActualGroupName = _groupManager.ActualGroup.Name;
        }
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            if (!_isSubscribe)
            {
                _isSubscribe = true;
                _managment.OnChannelsUpdated += UpdateChannels;
            }

            // Reloads on every appearance, so edits made in other screens show up on return.
            await LoadChannels();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Clears the flag as well, so the next appearance subscribes again.
            _managment.OnChannelsUpdated -= UpdateChannels;
            _isSubscribe = false;
        }


        private async Task LoadChannels(bool enableLoadingIndicator = true)
        {
            // Close passes false after a group change, so that reload does not show the indicator.
            IsLoadingData = enableLoadingIndicator;
            var tChannels = await _managment.GetChannelsAsync();
            var tEmptyChannels = _managment.GetEmptyNumbers();
            IsLoadingData = false;
            // Both queries must succeed to rebuild the list. If either fails, Channels keeps its
            // previous contents and the view is still told to refresh.
            if (!tChannels.IsError && !tEmptyChannels.IsError)
            {
                GroupingChannel(tChannels.Data.ToList(), tEmptyChannels.Data.ToList());
            }
            _updateAdapterInteraction.Raise(true);
        }

        private void GroupingChannel(List<Channel> channels, List<int> emptyChannels)
        {
            // Mutates the same list instance without calling the Channels setter, so no
            // PropertyChanged fires. The view learns of changes only through
            // UpdateAdapterInteraction.
            Channels.Clear();

            // Lazy filter of channels whose Number is in the actual group. It is enumerated only
            // in the editable branch.
            var tempChannels = channels.Where(x => _groupManager.ActualGroup.ChannelNumbers.Any(y => x.Number == y));

            if (!_groupManager.ActualGroup.IsEditable)
            {
                var tempChannel = new List<ChannelModel>();
                // Builds slots numbered 1..32 and fills them from all channels by Number - 1. A
                // channel number outside 1..32 would index out of range.
                for (var i = 1; i <= 32; i++)
                {
                    tempChannel.Add(new ChannelModel(i, this));
                }
                foreach (var item in channels)
                {
                    tempChannel[item.Number - 1].Update(item);
                }

                // Finds the last slot with a nonzero Id, then removes every slot after it. If no
                // slot is filled, temp ends at -1 and every slot is removed.
                var temp = 0;
                for (temp = (tempChannel.Count - 1); temp >= 0; temp--)
                {
                    if (tempChannel[temp].Id != 0)
                    {
                        break;
                    }
                }

                for(var j = (tempChannel.Count-1); j > temp; j--)
                {
                    tempChannel.RemoveAt(j);
                }
                // Appends one empty slot after the last used one. For example, channels 2 and 5
                // give slots 1..5 plus an empty slot 6. With no channels, only slot 1 remains. If
                // slot 32 is filled, nothing is appended.
                if (tempChannel.Count < 32)
                {
                    tempChannel.Add(new ChannelModel(tempChannel.Count+1, this));
                }

                foreach (var item in tempChannel)
                {
                    Channels.Add(item);
                }
            }
            else
            {
                // Editable groups list only their own channels, in the facade's order, with no
                // placeholders.
                foreach (var channel in tempChannels)
                {
                    Channels.Add(new ChannelModel(channel.Number, this));
                    Channels.Last().Update(channel);
                }
            }
        }

        private void UpdateChannels(object sender, IEnumerable<Channel> freshChannels)
        {
            foreach (var freshChannel in freshChannels)
            {
                // Matches rows by Id and updates them in place. A fresh channel with no matching
                // row is skipped until the next full load.
                var updatedChannel = Channels.FirstOrDefault(x => x.Id == freshChannel.Id);

                updatedChannel?.Update(freshChannel);
            }

            _updateAdapterInteraction.Raise(false);
        }

        public MvxNotifyTask LoadChannelsTask { get; private set; }

        public void OnClick(object arg)
        {
            // arg is the tapped slot's Number. When no slot matches, item?.Id == 0 is false and
            // the else branch also skips, so nothing happens.
            var item = Channels.FirstOrDefault(x => x.Number == (int)arg);
            if (item?.Id == 0 )
            {
                if (CheckForCanCreateChannel())
                {
                    _navigationService.Navigate<ChannelEditViewModel,KeyValuePair< BackChannelNavigation, Channel >>(
                        new KeyValuePair<BackChannelNavigation, Channel>(BackChannelNavigation.MainPage,
                        new Channel(AlarmWarningSettings.CreateDefault()) { Id = 0, Number = (int)arg}));
                }
            }
            else if( item != null)
            {
                _navigationService.Navigate<ChannelViewModel, int>(item.Id);
            }
        }

        /// <summary>
        /// Same checks as the settings screen, but the dialogs use the key "not_module" that Close
        /// listens for here.
        /// </summary>
        private bool CheckForCanCreateChannel()
        {
            var managers = _managment.GetDevices(DeviceFilter.Input);
            if (managers.IsError)
            {
                _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                    new MessageDialogModel(managers.Error.Code));
                return false;
            }
         
            if (managers.Data.ToList().Count == 0)
            {
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module",
                    "Отсутствуют модули ввода. Добавить модуль?", this));
          
                return false;
            }
            var countParametrs = false;
            foreach (var device in managers.Data)
            {
                if (_managment.GetEmptyParametersByDevice(device.Id).ToList().Count != 0)
                {
                    countParametrs = true;
                }
            }
            if (!countParametrs)
            {
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module",
                    "Отсутствуют модули ввода с доступными параметрами. Добавить новый модуль?", this));
                return false;
            }
            return true;
        }

        private IMvxCommand _selectGroupCommand;
        public IMvxCommand SelectGroupCommand => _selectGroupCommand ?? (_selectGroupCommand = new MvxRelayCommand(() =>
        {
            if (IsLoadingData)
            {
                return;
            }
            // Passes this so the group picker's result comes back through Close.
            _navigationService.Navigate<DialogGroupsViewModel, IDialogClose>(this);

        }, TimeSpan.FromSeconds(1)));

        public async void Close(object result)
        {
            if (result is KeyValuePair<string, bool>)
            {
            var data = (KeyValuePair<string, bool>)result;
            if (data.Key == "not_module")
            {
                if (data.Value)
                        await _navigationService.Navigate<ModuleInputEditViewModel,ModuleEditModel>(
                        new ModuleEditModel(BackModuleNavigation.MainPage));
                }
            }
            // The int value itself is not used. The group name is read back from _groupManager,
            // and the list reloads without the loading indicator.
            if (result is int)
            {
                ActualGroupName = _groupManager.ActualGroup.Name;
                await LoadChannels(false);
            }
        }
    }
}
