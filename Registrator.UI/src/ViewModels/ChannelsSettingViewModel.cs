/*
 * Lists every channel for the settings screen, sorted by channel number, as ChannelsSettingModel
 * rows that call back into this view model when tapped. A tap opens the channel editor for the
 * Channel whose Id matches the row. Creating a channel first checks that at least one input module
 * exists and still has a free parameter. If not, it shows a question dialog keyed
 * "not_module_input", and Close opens the module editor when that answer is yes.
 */
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Registrator.UI.Models;
using Registrator.Core.Models.Managment;
using Registrator.UI.Models.Dialog;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;

namespace Registrator.UI.ViewModels
{
    public class ChannelsSettingViewModel : MvxViewModel, IToolbar, IRecyclerItem, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Keeps the full Channel objects from the last load so EditChannelCommand can find one by
        /// row Id. The displayed rows hold only strings.
        /// </summary>
        private List<Channel> _channels;



        private MvxObservableCollection<ChannelsSettingModel> _channelsSetting;

        public MvxObservableCollection<ChannelsSettingModel> ChannelsSetting
        {
            get { return _channelsSetting; }
            set
            {
                if (Equals(_channelsSetting, value))
                {
                    return;
                }
                _channelsSetting = value;
                RaisePropertyChanged(() => ChannelsSetting);
            }
        }

        public ChannelsSettingViewModel(IManagmentFacade managment, ICustomNavigation customNavigation, IUserManager userManager)
        {
            _navigationService = customNavigation;
            _userManager = userManager;
            _managment = managment;
            ChannelsSetting = new MvxObservableCollection<ChannelsSettingModel>();
        }

        public override Task Initialize()
        {
            // Returns at once. Loading runs inside an MvxNotifyTask that the view can observe
            // through LoadChannelsTask.
            LoadChannelsTask = MvvmCross.ViewModels.MvxNotifyTask.Create(LoadChannels);

            return Task.FromResult(0);
        }

        private async Task LoadChannels()
        {
            var result = _managment.GetChannels();
            // On a failed query the method returns early, and ChannelsSetting stays empty.
            if (result.IsError)
            {
                return;
            }
            _channels = result.Data.ToList();
            // The Number column is the row's 1-based position after sorting, while ChannelNumber
            // is the channel's own number. For example, channels numbered 3, 7 and 12 show rows 1,
            // 2 and 3.
            var channels = _channels.OrderBy(x => x.Number).ToList();
            for (var i = 0; i < channels.Count; i++)
            {
                ChannelsSetting.Add(new ChannelsSettingModel()
                {
                    Id = channels[i].Id,
                    Number = (i + 1).ToString(),
                    Name = channels[i].Name,
                    ChannelNumber = channels[i].Number.ToString(),
                    Color = channels[i].Color,
                    Module = channels[i].DeviceConfig.Name,
                    Register = LocalizeWorker.GetLocale(channels[i].Register.Name),
                    RecyclerItem = this
                });
            }
        }

        public bool HavePermission => _userManager.ActualUser.CanChannelManagment;

        public MvxNotifyTask LoadChannelsTask { get; private set; }

        private IMvxCommand _createNewChannelCommand;
        /// <summary>
        /// The command is built on first access and the same instance is reused afterwards.
        /// </summary>
        public IMvxCommand CreateNewChannelCommand => _createNewChannelCommand ?? (_createNewChannelCommand = new MvxRelayCommand(() =>
        {
            if (CheckForCanCreateChannel())
            {
                // Opens the editor with a null Channel and the settings page as the return target.
                _navigationService.Navigate<ChannelEditViewModel, KeyValuePair<BackChannelNavigation, Channel>>(
                new KeyValuePair<BackChannelNavigation, Channel>(
                    BackChannelNavigation.ChannelSettingsPage, null));
            }
        }, TimeSpan.FromSeconds(1)));

        private IMvxCommand _backCommand;
        public IMvxCommand BackCommand => _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
        {
            _navigationService.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));

        private IMvxCommand _editChannelCommand;
        /// <summary>
        /// temp is the row Id boxed as object, so it is cast back to int. Find yields null when no
        /// loaded channel has that Id.
        /// </summary>
        public IMvxCommand EditChannelCommand => _editChannelCommand ?? (_editChannelCommand = new MvxRelayCommand((temp) =>
         {
             _navigationService.Navigate<ChannelEditViewModel, KeyValuePair<BackChannelNavigation, Channel>>(
            new KeyValuePair<BackChannelNavigation, Channel>(BackChannelNavigation.ChannelSettingsPage,
            _channels.Find(x => ((int)temp) == x.Id)));
         }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// IRecyclerItem entry point used by rows. It routes the tap through the edit command.
        /// </summary>
        public void OnClick(object arg)
        {
            EditChannelCommand.Execute(arg);
        }

        /// <summary>
        /// Runs three checks in order: the device query must succeed, at least one input device
        /// must exist, and at least one of those must report an empty parameter. The first failing
        /// check shows its own dialog and returns false. The loop does not stop at the first match,
        /// so every input device is queried.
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
                // Passes this as the dialog owner, so the user's answer arrives in Close under the
                // key "not_module_input".
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module_input",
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
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module_input",
                    "Отсутствуют модули ввода с доступными параметрами. Добавить новый модуль?", this));
                return false;
            }
            return true;
        }

        private IMvxCommand _createNewModuleCommand;
        public IMvxCommand CreateNewModuleCommand => _createNewModuleCommand ?? (_createNewModuleCommand = new MvxRelayCommand(() =>
        {
            _navigationService.Navigate<ModuleInputEditViewModel, ModuleEditModel>(
            new ModuleEditModel(BackModuleNavigation.ChannelsSettingPage));
        }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Acts only on a KeyValuePair&lt;string, bool&gt; with key "not_module_input" and a true
        /// value. Any other result is ignored.
        /// </summary>
        public void Close(object result)
        {
            if (result is KeyValuePair<string, bool>)
            {
                var data = (KeyValuePair<string, bool>)result;
                if (data.Key == "not_module_input")
                {
                    if (data.Value)
                        CreateNewModuleCommand.Execute();
                }
            }
        }
    }
}
