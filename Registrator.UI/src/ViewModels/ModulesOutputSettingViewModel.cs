/*
 * Shows the output devices as a list on a settings screen and sends the user to the output-module
 * edit screen to change one or add one. Initialize fetches devices under the output filter, orders
 * them by creation time and adds a row per device. Each row carries a position number, a localized
 * type and the device's name, protocol and address. Each row points back to this view model, so a
 * tap goes through OnClick into EditModuleCommand with the row's argument. The Add, Edit and Back
 * commands are built lazily, each with a one-second TimeSpan, and navigate through the custom
 * navigation service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// IRecyclerItem lets each row forward its click to this instance through OnClick.
    /// </summary>
    public class ModulesOutputSettingViewModel : MvxViewModel, IToolbar, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly Core.Templates.ITemplateManagmentFacade _templateManagment;
        private readonly IUserManager _userManager;
        private MvxObservableCollection<ModuleSettingModel> _moduleSetting;
        private MvxRelayCommand _addNewModuleCommand;
        private MvxRelayCommand _editModuleCommand;
        private MvxRelayCommand _backCommand;

        public MvxObservableCollection<ModuleSettingModel> ModelsSetting
        {
            get { return _moduleSetting; }
            set
            {
                // Assigning the collection already held skips both the store and the notification.
                if (Equals(ModelsSetting, value))
                {
                    return;
                }

                _moduleSetting = value;
                RaisePropertyChanged(() => ModelsSetting);
            }
        }


        public ModulesOutputSettingViewModel(IManagmentFacade managment
                                            , Core.Templates.ITemplateManagmentFacade templateManagment
                                            , ICustomNavigation customNavigation
                                            , IUserManager userManager)
        {
            _managment = managment;
            _templateManagment = templateManagment;
            _navigationService = customNavigation;
            _userManager = userManager;
            // Created up front so rows added during Initialize reach bound views through the
            // collection's own change events.
            ModelsSetting = new MvxObservableCollection<ModuleSettingModel>();

        }

        public override async Task Initialize()
        {
            var result = _managment.GetDevices(DeviceFilter.Output);

            // When the facade reports an error, the screen simply shows no rows.
            if (!result.IsError)
            {
                // id counts rows after the CreationDateTime sort, so the oldest device shows "1"
                // whatever its Id is.
                var id = 0;
                var list = result.Data.OrderBy(x => x.CreationDateTime);
                foreach (var device in list)
                {
                    id++;
                    // Here the device's TemplateCode is passed to GetTemplateInfo as it stands,
                    // and DeviceName.GetLocale() gives the displayed type.
                    var locale = _templateManagment.GetTemplateInfo(device.TemplateCode)
                        .DeviceName.GetLocale();

                    ModelsSetting.Add(new ModuleSettingModel
                    {
                        Id = device.Id,
                        Number = id.ToString(),
                        Name = device.Name,
                        Type = locale,
                        Interface = device.Protocol.ToString("G"),
                        Address = device.Address.ToString(),
                        IsEditable = true,
                        RecyclerItem = this
                    });
                }
            }
        }

        /// <summary>
        /// Evaluated from the current user each time it is read.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanDeviceManagment;

        public IMvxCommand AddNewModuleCommand => _addNewModuleCommand ?? (_addNewModuleCommand
        = new MvxRelayCommand(() =>
        {
            // The index -1 asks the edit screen to create a new output module.
            _navigationService.Navigate<ModuleOutputEditViewModel, ModuleEditModel>(new ModuleEditModel(BackModuleNavigation.OutputModulesSettings, -1));
        }, TimeSpan.FromSeconds(1)));

        public IMvxCommand EditModuleCommand => _editModuleCommand ?? (_editModuleCommand
        = new MvxRelayCommand(obj =>
        {
            // obj has to be a boxed int or the cast throws; the value becomes the edit index.
            var index = (int)obj;
            _navigationService.Navigate<ModuleOutputEditViewModel, ModuleEditModel>(new ModuleEditModel(BackModuleNavigation.OutputModulesSettings, index));
        }, TimeSpan.FromSeconds(1)));


        public void OnClick(object arg)
            => EditModuleCommand.Execute(arg);

        public IMvxCommand BackCommand => _backCommand ?? (_backCommand
        = new MvxRelayCommand(() =>
        {
            _navigationService.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));
    }
}
