/*
 * Shows the input devices as a list on a settings screen and sends the user to the input-module
 * edit screen to change one or add one. Initialize asks the management facade for devices under
 * the input filter. It sorts them by creation time and appends one row per device, with a running
 * number and a localized type name. Each row keeps this view model as its recycler item, so a row
 * tap reaches OnClick, which runs EditModuleCommand. Add and Back also navigate, and every command
 * is created once, on first read, with a one-second TimeSpan.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Implements IRecyclerItem so that rows built in Initialize can hand clicks back to OnClick.
    /// </summary>
    public class ModulesInputSettingViewModel : MvxViewModel, IToolbar, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly Core.Templates.ITemplateManagmentFacade _templateManagment;
        private readonly IUserManager _userManager;
        private MvxObservableCollection<ModuleSettingModel> _moduleSetting;
        private MvxRelayCommand _editModuleCommand;
        private MvxRelayCommand _addNewModuleCommand;
        private MvxRelayCommand _backCommand;

        public MvxObservableCollection<ModuleSettingModel> ModelsSetting
        {
            get { return _moduleSetting; }
            set
            {
                // Equals(object, object) returns early when the same collection is assigned again,
                // so no change notification is raised.
                if (Equals(ModelsSetting, value))
                {
                    return;
                }

                _moduleSetting = value;
                RaisePropertyChanged(() => ModelsSetting);
            }
        }


        public ModulesInputSettingViewModel(IManagmentFacade managment
                                            , Core.Templates.ITemplateManagmentFacade templateManagment
                                            , ICustomNavigation customNavigation
                                            , IUserManager userManager)
        {
            _navigationService = customNavigation;
            _userManager = userManager;
            _managment = managment;
            _templateManagment = templateManagment;
            // The collection exists before Initialize runs, so Initialize can add rows without a
            // null check.
            ModelsSetting = new MvxObservableCollection<ModuleSettingModel>();
        }

        public override async Task Initialize()
        {
            var result = _managment.GetDevices(DeviceFilter.Input);
            // On an error result nothing is added and the list stays empty, with no message shown.
            if (!result.IsError)
            {
                // Number is the 1-based position after sorting, not the device Id: devices created
                // at t1 < t2 < t3 get "1", "2", "3".
                var id = 0;
                var list = result.Data.OrderBy(x => x.CreationDateTime);
                foreach (var device in list)
                {
                    id++;
                    // The device's template code is parsed into a TemplateCode and then used to
                    // look up the template info whose localized DeviceName fills the Type column.
                    var locale = _templateManagment.GetTemplateInfo(Core.Templates.TemplateCode.Parse(device.TemplateCode.DeviceCode)).DeviceName.GetLocale();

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
        /// Read from the current user on every access; no change notification is raised if the user
        /// changes.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanDeviceManagment;

        public IMvxCommand EditModuleCommand => _editModuleCommand ?? (_editModuleCommand
        = new MvxRelayCommand(arg =>
        {
            // The argument must be a boxed int, because any other type makes the cast throw; it is
            // passed on unchanged as the edit index.
            var index = (int)arg;
            _navigationService.Navigate<ModuleInputEditViewModel, ModuleEditModel>(new ModuleEditModel(BackModuleNavigation.InputModulesSettingsPage, index));
        }, TimeSpan.FromSeconds(1)));

        public void OnClick(object arg)
            => EditModuleCommand.Execute(arg);

        public IMvxCommand AddNewModuleCommand => _addNewModuleCommand ?? (_addNewModuleCommand
        = new MvxRelayCommand(() =>
        {
            // The index -1 opens the edit screen for a new module instead of an existing row.
            _navigationService.Navigate<ModuleInputEditViewModel, ModuleEditModel>(new ModuleEditModel(BackModuleNavigation.InputModulesSettingsPage, -1));
        }, TimeSpan.FromSeconds(1)));

        public IMvxCommand BackCommand => _backCommand ?? (_backCommand
        = new MvxRelayCommand(() =>
        {
            _navigationService.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));
    }
}
