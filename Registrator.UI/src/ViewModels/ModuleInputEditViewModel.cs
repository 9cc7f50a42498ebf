/*
 * Drives the page that creates or edits an input module: a name, connection settings held in a
 * ModuleDialogModel, a chosen device template and the list of that template's parameters.
 * Initialize picks one of four set-up paths from DeviceId (-1 for a new module) and IsRestore().
 * Each path fills the template spinner and calls UpdateTemplate, which loads the template through
 * the template facade and rebuilds Parameters and the protocol choices. Parameters are edited on a
 * separate page: the current form is packed into a fresh ModuleEditModel before navigating there.
 * Dialogs opened here report back through Close, which acts on the type of the returned object.
 * The static tempCode names the temporary user template that parameters are written to; leaving
 * without saving deletes it, and saving stamps its Udid into the device's TemplateCode.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.Communication;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Models;
using Registrator.Core.Settings;
using Registrator.Core;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.DAL.Importer;
using Registrator.DAL;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Models.Spinner;
using Registrator.UI.Validation.Rules;
using Registrator.UI.ViewModels;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Usb;
using Xamarin.Essentials;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Passes itself as the close target to the template spinner, the settings dialog, the file
    /// explorer and the question dialogs, so every one of their results ends up in Close.
    /// </summary>
    public class ModuleInputEditViewModel : MvxViewModel<ModuleEditModel>, IToolbar, IRecyclerItem, IDialogClose, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly ITemplateManagmentFacade _managmentTemplate;
        private readonly IManagmentFacade _managment;
        private readonly IUserManager _userManager;
        private readonly IUsbFacade _usbFacade;
        /// <summary>
        /// Static, so every instance of this view model shares one value, and it outlives any
        /// single instance. Its FullCode is where parameters are loaded from and added to, and its
        /// Udid goes into the saved TemplateCode. InitNewModule, EditModule, Close and
        /// LoadParametersFromFile assign it; the two restore paths do not, so they work on whatever
        /// value is already here.
        /// </summary>
        private static TemplateCode tempCode;
        private ModuleEditModel _moduleModel;
        /// <summary>
        /// Settings that the extended-settings dialog edits; Close swaps in the instance the dialog
        /// hands back.
        /// </summary>
        private ModuleDialogModel _extendedSetting;
        private ValidationObject<string> _name;
        public SpinnerModel<ExtendedTemplateInfo> TemplateItems;
        private bool _isEditable;
        private MvxObservableCollection<ModuleParametersSettingModel> _parameters;
        private MvxRelayCommand _backCommand;
        private MvxRelayCommand _openExtendSetting;
        private MvxRelayCommand _editParamCommand;
        private MvxRelayCommand _addParamCommand;
        private MvxRelayCommand _loadParamFromFile;
        private MvxRelayCommand _saveCommand;
        /// <summary>
        /// Channel ids returned by CheckDeviceIsUsed in DeleteCommand, kept until the user answers
        /// the delete_module_plus_channels question in Close.
        /// </summary>
        private IReadOnlyList<int> linkedChannels;
        private MvxRelayCommand _deleteCommand;
        private MvxRelayCommand _cancelCommand;
        private bool _isEditPage;

        public ModuleInputEditViewModel(ITemplateManagmentFacade managmentTemplate, IManagmentFacade managment,
            ICustomNavigation customNavigation, IUserManager userManager, IUsbFacade usbFacade)
        {
            _navigationService = customNavigation;
            _userManager = userManager;
            _managmentTemplate = managmentTemplate;
            _managment = managment;
            _usbFacade = usbFacade;
            // The spinner receives this view model as its close target, so picking a template
            // arrives in Close as a SpinnerObject<ExtendedTemplateInfo>.
            TemplateItems = new SpinnerModel<ExtendedTemplateInfo>(_navigationService, this, "Тип модуля");
            Parameters = new MvxObservableCollection<ModuleParametersSettingModel>();
            // Name starts with NameLengthRule as its only rule; Validate calls Name.Validate()
            // before a save.
            Name = new ValidationObject<string>(true);
            Name.Validations.Add(new NameLengthRule());
        }

        public ValidationObject<string> Name
        {
            get { return _name; }
            set
            {
                if (Equals(_name, value))
                {
                    return;
                }

                _name = value;
                // Replacing Name also raises change notifications for the three commands that read
                // Name.Value, so bindings on them refresh along with Name.
                RaisePropertyChanged(nameof(EditParamCommand));
                RaisePropertyChanged(nameof(AddNewParam));
                RaisePropertyChanged(nameof(SaveCommand));
                RaisePropertyChanged(nameof(Name));
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value)
                {
                    return;
                }

                // The guard compares the requested value and the stored value, but the stored
                // value is masked by HavePermission. For a user without permission, setting true
                // stores false, and the next request for true passes the guard again and stores
                // false again.
                _isEditable = HavePermission && value;
                RaisePropertyChanged(nameof(IsEditable));
            }
        }

        public MvxObservableCollection<ModuleParametersSettingModel> Parameters
        {
            get { return _parameters; }
            set
            {
                if (Equals(_parameters, value))
                {
                    return;
                }

                _parameters = value;
                RaisePropertyChanged(nameof(Parameters));
            }
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so _moduleModel is set before Initialize
        /// reads DeviceId and IsRestore().
        /// </summary>
        public override void Prepare(ModuleEditModel model)
        {
            _moduleModel = model;
        }

        public override async Task Initialize()
        {
            // The settings object is created only once; a later Initialize on the same instance
            // keeps the existing one.
            if (_extendedSetting == null)
            {
                _extendedSetting = new ModuleDialogModel();
            }

            // The cases are: DeviceId -1 without a restore starts a new module from the first
            // template; -1 with a restore rebuilds an unsaved module after a parameter edit; a
            // real id with a restore rebuilds an edit in progress; a real id alone loads the saved
            // device.
            if (_moduleModel.DeviceId == -1 && !_moduleModel.IsRestore())
            {
                IsEditPage = false;
                InitNewModule();
                _moduleModel.NullableData();
            }
            else if (_moduleModel.DeviceId == -1 && _moduleModel.IsRestore())
            {
                IsEditPage = false;
                RestoreNewModule();
            }
            else if (_moduleModel.DeviceId != -1 && _moduleModel.IsRestore())
            {
                RestoreEditModule();
                IsEditPage = true;
            }
            else
            {
                EditModule();
                IsEditPage = true;
            }

            // A user without the device-management right gets a message but stays on the page.
            // Editing is blocked through IsEditable, not by leaving.
            if (!HavePermission)
            {
                await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                    new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
            }
        }

        private void InitNewModule()
        {
            // Lists every template for input devices and selects the first one. A temporary user
            // template is created from that template's code, and UpdateNewTemplate copies the
            // template's parameters into it.
            var newDevicesTemplate = _managmentTemplate.GetTemplates(DeviceFilter.Input).ToList();
            TemplateItems.AddRange(newDevicesTemplate);
            TemplateItems.SelectedItem = TemplateItems.Items.FirstOrDefault();
            tempCode = _managmentTemplate.CreateTempUserTemplate(TemplateItems.SelectedItem.Value.Code);
            UpdateNewTemplate();
        }

        private void RestoreNewModule()
        {
            // Form values come from the snapshot that EditParamCommand or AddNewParam put into
            // ModuleEditModel before opening the parameter page.
            var data = _moduleModel.GetData();
            Name.Value = data.Name;
            _extendedSetting.Address.Value = data.Adders;
            _extendedSetting.TimeOut.Value = data.TimeOut;
            _extendedSetting.NetworkAddress.Value = data.TcpAddress;
            _extendedSetting.SelectedSerialSetup = new SpinnerSerialSetup(data.SerialSetup);
            _extendedSetting.SelectedDataRate = new SpinnerDataRate(data.SerialSpeed);
            _extendedSetting.Port.Value = data.TcpPort;
            TemplateItems.Clear();
            foreach (var item in _managmentTemplate.GetTemplates(DeviceFilter.Input))
            {
                TemplateItems.Add(item);
            }

            // The entry at the saved index is replaced with info built from the saved
            // TemplateCode, which may be a temporary user code and not the base one. This way the
            // selected item describes the template that was actually being edited.
            TemplateItems.Items[data.TemplateIndex] =
                new SpinnerObject<ExtendedTemplateInfo>(
                    _managmentTemplate.GetTemplateInfo(TemplateCode.Parse(data.TemplateCode)));
            TemplateItems.SelectedItem = TemplateItems.Items[data.TemplateIndex];
            // Passing true makes IsTemplateEditable true, so UpdateTemplate loads
            // tempCode.FullCode and shows the parameters changed on the parameter page.
            UpdateTemplate(true);
            // The protocol list is rebuilt in SupportedProtocols order, the same order
            // UpdateTemplate used when the snapshot took ProtocolIndex. The index therefore points
            // at the protocol chosen before. This overrides the choice UpdateTemplate just made.
            var protocol = TemplateItems.SelectedItem.Value.SupportedProtocols
                .Select(x => new SpinnerProtocol(x)).ToList();
            _extendedSetting.ProtocolItems = new ObservableCollection<SpinnerProtocol>(protocol);
            _extendedSetting.SelectedProtocol = protocol[data.ProtocolIndex];
        }

        /// <summary>
        /// Unlike RestoreNewModule, the list holds only the saved template, so TemplateIndex is
        /// expected to be 0.
        /// </summary>
        private void RestoreEditModule()
        {
            // The device's saved template is shown on its own. This path calls
            // ResetTempUserTemplate but does not assign tempCode.
            _managmentTemplate.ResetTempUserTemplate();
            var data = _moduleModel.GetData();
            Name.Value = data.Name;
            _extendedSetting.IsSaveModel = true;
            _extendedSetting.Address.Value = data.Adders;
            _extendedSetting.TimeOut.Value = data.TimeOut;
            _extendedSetting.NetworkAddress.Value = data.TcpAddress;
            _extendedSetting.SelectedSerialSetup = new SpinnerSerialSetup(data.SerialSetup);
            _extendedSetting.SelectedDataRate = new SpinnerDataRate(data.SerialSpeed);
            _extendedSetting.Port.Value = data.TcpPort;
            var template = _managmentTemplate.GetTemplateInfo(TemplateCode.Parse(data.TemplateCode));
            TemplateItems.Add(template);
            TemplateItems.SelectedItem = TemplateItems.Items[data.TemplateIndex];
            // As in RestoreNewModule, true makes UpdateTemplate load tempCode.FullCode, not the
            // base code in the spinner.
            UpdateTemplate(true);
            IsEditable = TemplateItems.SelectedItem.Value.IsEditable;
            var protocol = TemplateItems.SelectedItem.Value.SupportedProtocols.Select(x => new SpinnerProtocol(x))
                .ToList();
            _extendedSetting.ProtocolItems = new ObservableCollection<SpinnerProtocol>(protocol);
            _extendedSetting.SelectedProtocol = protocol[data.ProtocolIndex];
        }

        private void EditModule()
        {
            // If GetDevice reports an error, nothing below runs: the name, the settings, the
            // spinner and the parameter list stay empty.
            _managmentTemplate.ResetTempUserTemplate();
            var device = _managment.GetDevice(_moduleModel.DeviceId);
            if (!device.IsError)
            {
                DeviceConfig deviceConfig = device.Data;
                Name.Value = deviceConfig.Name;
                _extendedSetting.IsSaveModel = true;
                _extendedSetting.Address.Value = deviceConfig.Address;
                _extendedSetting.NetworkAddress.Value = deviceConfig.TcpAddress;
                _extendedSetting.TimeOut.Value = deviceConfig.ReadTimeout;
                _extendedSetting.SelectedSerialSetup = new SpinnerSerialSetup(deviceConfig.SerialSetup);
                _extendedSetting.SelectedDataRate = new SpinnerDataRate((DataRateEnum) deviceConfig.SerialSpeed);
                // The protocol is set before UpdateTemplate runs, so UpdateTemplate keeps it when
                // an item with the same Protocol value is in the rebuilt list.
                _extendedSetting.SelectedProtocol = new SpinnerProtocol(deviceConfig.Protocol);
                _extendedSetting.Port.Value = deviceConfig.TcpPort;
                ExtendedTemplateInfo template =
                    _managmentTemplate.GetTemplateInfo(
                        TemplateCode.Parse(deviceConfig.TemplateCode.DeviceCode));
                TemplateItems.Add(template);
                TemplateItems.SelectedItem = TemplateItems.Items.FirstOrDefault();
                // tempCode must be set before UpdateTemplate(true), because that call swaps the
                // spinner code for tempCode.FullCode. Here it is the device's own template code.
                tempCode = deviceConfig.TemplateCode;
                UpdateTemplate(true);
                // Loads the same full code again and rebuilds Parameters with the template's
                // IsEditable flag, replacing the list that UpdateTemplate just built.
                var parameterSmResult = _managmentTemplate.LoadTemplate(deviceConfig.TemplateCode.FullCode, true);
                if (!parameterSmResult.IsError)
                {
                    var parameters = parameterSmResult.Data.Parameters;
                    LoadParameters(parameters, template.IsEditable);
                }
            }
        }

        private void UpdateNewTemplate()
        {
            // With the default false, the selected code is loaded as it is unless it contains
            // "user". The loaded parameters are then added to the temporary template named by
            // tempCode.FullCode.
            Template result = UpdateTemplate();
            if (result == null)
            {
                // If the load fails, nothing is copied, and the temporary template keeps whatever
                // it already holds.
                return;
            }

            _managmentTemplate.AddParameters(tempCode.FullCode, result.Parameters);
        }

        private Template UpdateTemplate(bool isEditable = false)
        {
            // ProtocolItems may still be null on the first run; later runs clear it so protocols
            // from the previous template do not stay behind.
            _extendedSetting.ProtocolItems?.Clear();
            string code = TemplateItems.SelectedItem.Value.Code;
            // Example: a base code with isEditable false is loaded as it is. With isEditable true,
            // or with a code containing "user", tempCode.FullCode is loaded.
            if (IsTemplateEditable(code, isEditable))
            {
                code = tempCode.FullCode;
            }

            // IsUser is worked out from the code after the swap, so an edit session running on the
            // temporary code counts as a user template.
            _extendedSetting.IsUser = code.Contains("user");
            var templateLm = _managmentTemplate.LoadTemplate(code, isEditable);
            // On error the protocol list stays cleared and Parameters keeps its old rows.
            if (templateLm.IsError)
            {
                return null;
            }

            Template serverTemplate = templateLm.Data;
            IsEditable = TemplateItems.SelectedItem.Value.IsEditable;
            foreach (var protocol in TemplateItems.SelectedItem.Value.SupportedProtocols)
            {
                _extendedSetting.ProtocolItems.Add(new SpinnerProtocol(protocol));
            }
            // Protocol choice: none yet, or one missing from the new list, falls back to the first
            // item. Otherwise the item with the same Protocol value is picked, so the selection
            // points at an object inside the new list.
            if (_extendedSetting.SelectedProtocol == null)
            {
                _extendedSetting.SelectedProtocol = _extendedSetting.ProtocolItems.First();
            }
            else if (!_extendedSetting.ProtocolItems.Contains(_extendedSetting.SelectedProtocol))
            {
                _extendedSetting.SelectedProtocol = _extendedSetting.ProtocolItems.First();
            }
            else
            {
                SpinnerProtocol protocol =
                    _extendedSetting.ProtocolItems.FirstOrDefault(it =>
                        it.Protocol == _extendedSetting.SelectedProtocol.Protocol);
                _extendedSetting.SelectedProtocol = protocol ?? _extendedSetting.ProtocolItems.First();
            }

            // Default to 8N1 and 1200 only when nothing is chosen yet, so values restored or read
            // from the device are kept.
            if (_extendedSetting.SelectedSerialSetup == null)
            {
                _extendedSetting.SelectedSerialSetup = new SpinnerSerialSetup(SerialSetup._8N1);
            }

            if (_extendedSetting.SelectedDataRate == null)
            {
                _extendedSetting.SelectedDataRate = new SpinnerDataRate(DataRateEnum.Speed1200);
            }

            var parameters = serverTemplate.Parameters;
            LoadParameters(parameters, TemplateItems.SelectedItem.Value.IsEditable);
            return serverTemplate;
        }

        /// <summary>
        /// Clears first, so repeated calls replace the rows. Rows are numbered from 1 in ascending
        /// Address order. Example: addresses 40, 10, 25 become rows 1:10, 2:25, 3:40.
        /// </summary>
        private void LoadParameters(List<Parameter> parameters, bool isEditable)
        {
            Parameters.Clear();
            var index = 0;

            foreach (var parameter in parameters.OrderBy(x => x.Address))
            {
                index += 1;
                Parameters.Add(new ModuleParametersSettingModel(index, parameter.Address,
                    parameter.ToModbusParameter(), isEditable, this));
            }
        }

        private bool IsTemplateEditable(string code, bool isEditable)
        {
            // Uses the non-short-circuit | on two bools, so the result is the same as ||. The
            // Contains check is case-sensitive.
            return code.Contains("user") | isEditable;
        }


        /// <summary>
        /// Called from Close once a file has been picked in the file explorer. Being async void,
        /// callers cannot await it or see its exceptions.
        /// </summary>
        public async void LoadParametersFromFile(string fileName)
        {
            // ParseType.Auto is passed to the importer. On error, ErrorCode is mapped to DALError
            // to pick a message, and data.Message is inserted as the row.
            var reader = new ModbusParametersImporter(ParseType.Auto);
            var data = reader.Read(fileName);
            if (data.IsError)
            {
                switch ((DALError) data.ErrorCode)
                {
                    case DALError.DuplicateId:
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Дубликат адреса параметра на " + data.Message + " ряду"));
                        break;
                    case DALError.DuplicateName:
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Дубликат имени параметра на " + data.Message + " ряду"));
                        break;
                    case DALError.InvalidFormat:
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Некорректный формат данных параметра на " + data.Message +
                                                   " ряду"));
                        break;
                    case DALError.InvalidFunction:
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Некорректная функция параметра на " + data.Message + " ряду"));
                        break;
                    case DALError.DataError:
                        // For DataError only, the row and column come from reader.GetPos, as
                        // pos[0] and pos[1].
                        var pos = reader.GetPos(data.Error);
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(String.Format("Некорректные данные в ряду {0} и в колонке {1}",
                                pos[0], pos[1])));
                        break;
                    default:
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Некорректный файл"));
                        break;
                }

                return;
            }

            // Only a successful import replaces the template: the previous temporary template is
            // deleted, if the facade marks it as new, and a fresh one with no base code takes its
            // place.
            DeleteTempUserTemplate();
            tempCode = _managmentTemplate.CreateTempUserTemplate();
            Parameters.Clear();
            var index = 0;

            // Imported rows are sorted by RegisterAddress and numbered from 1. Each gets a
            // generated key "code" + register + "." + current ticks, so register 100 becomes
            // "code100." followed by the tick count. Every imported row is editable.
            foreach (var importParam in data.Data.Parameters.OrderBy(x => x.RegisterAddress))
            {
                index += 1;
                var param = new ModuleParametersSettingModel(index,
                    $"code{importParam.RegisterAddress}.{DateTime.Now.Ticks}", importParam, true, this);
                Parameters.Add(param);
                // The imported parameters are always added to the new temporary template.
                _managmentTemplate.AddParameter(tempCode.FullCode, param.Modbus);
            }
        }

        public IMvxCommand BackCommand =>
            _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
            {
                DeleteTempUserTemplate();
                _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
            }, TimeSpan.FromSeconds(1)));

        public IMvxCommand OpenExtendSetting =>
            _openExtendSetting ?? (_openExtendSetting = new MvxRelayCommand(() =>
            {
                // The choice lists are built on first use, or whenever either one is null; later
                // openings reuse them.
                if (_extendedSetting.DataRateItems == null || _extendedSetting.SerialSetupItems == null)
                {
                    _extendedSetting.DataRateItems =
                        new ObservableCollection<SpinnerDataRate>(SpinnerDataRate.GetDataRateList());
                    _extendedSetting.SerialSetupItems =
                        new ObservableCollection<SpinnerSerialSetup>(SpinnerSerialSetup.GetSerialSetupList());
                }

                // DialogClose is set on each opening, so the dialog's returned ModuleDialogModel
                // reaches Close and replaces _extendedSetting.
                _extendedSetting.DialogClose = this;
                _navigationService.Navigate<ModuleDialogViewModel, ModuleDialogModel>(_extendedSetting);
            }, TimeSpan.FromSeconds(1)));

        public IMvxCommand EditParamCommand =>
            _editParamCommand ?? (_editParamCommand = new MvxRelayCommand(arg =>
            {
                var name = Name.Value;
                var address = _extendedSetting.Address.Value;
                var time = _extendedSetting.TimeOut.Value;
                // ProtocolIndex is the position of the selected protocol in ProtocolItems, matched
                // by Protocol value. The restore paths use it as an index into a list rebuilt in
                // the same order.
                var protocol2 = _extendedSetting.ProtocolItems.Select((x, i) => new {x, i})
                    .First(collect => collect.x.Protocol == _extendedSetting.SelectedProtocol.Protocol).i;
                var index = TemplateItems.Items.IndexOf(TemplateItems.SelectedItem);
                var networkAddress = _extendedSetting.NetworkAddress.Value;
                // The form is packed into a new ModuleEditModel, so coming back from the parameter
                // page can rebuild it. Here the template code is always tempCode.FullCode.
                _moduleModel = new ModuleEditModel(_moduleModel.BackNavigation, _moduleModel.DeviceId, name, address,
                    time, protocol2, tempCode.FullCode, index, _extendedSetting.SelectedSerialSetup.SerialSetup, networkAddress, _extendedSetting.SelectedDataRate.DataRateEnum, _extendedSetting.Port.Value);
                // true marks an edit of an existing row. The clicked object is cast to
                // ModbusParameter.
                _navigationService.Navigate<ParamEditViewModel, ParamEditModel>(
                    new ParamEditModel(_moduleModel, true, TemplateItems.SelectedItem.Value.IsEditable, (ModbusParameter) arg));
            }, TimeSpan.FromSeconds(1)));

        public void OnClick(object arg)
        {
            // Forwards to EditParamCommand, so arg must be a ModbusParameter, or null, for the
            // cast there to succeed.
            EditParamCommand.Execute(arg);
        }

        public IMvxCommand AddNewParam =>
            _addParamCommand ?? (_addParamCommand = new MvxRelayCommand(() =>
            {
                // Same snapshot as EditParamCommand, except the code goes through GetCode. The
                // temporary code is used only when the selected template's code contains "user".
                // false and no parameter mark a new row.
                var protocol = _extendedSetting.ProtocolItems.Select((x, i) => new {x, i})
                    .First(collect => collect.x.Protocol == _extendedSetting.SelectedProtocol.Protocol).i;
                _moduleModel = new ModuleEditModel(_moduleModel.BackNavigation, _moduleModel.DeviceId,
                    Name.Value, _extendedSetting.Address.Value,
                    _extendedSetting.TimeOut.Value, protocol, GetCode(TemplateItems.SelectedItem.Value.Code),
                    TemplateItems.Items.IndexOf(TemplateItems.SelectedItem),
                    _extendedSetting.SelectedSerialSetup.SerialSetup,
                    _extendedSetting.NetworkAddress.Value, _extendedSetting.SelectedDataRate.DataRateEnum, _extendedSetting.Port.Value);
                _navigationService.Navigate<ParamEditViewModel, ParamEditModel>(new ParamEditModel(_moduleModel, false,
                    TemplateItems.SelectedItem.Value.IsEditable));
            }, TimeSpan.FromSeconds(1)));

        public IMvxCommand LoadParamFromFile =>
            _loadParamFromFile ?? (_loadParamFromFile = new MvxRelayCommand(async () =>
            {
                try
                {
                    // The file explorer opens at UsbPath, with this view model as its close
                    // target. The picked file comes back to Close as a FileItemModel.
                    if (!_usbFacade.IsUsbAvailable)
                    {
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Usb-накопитель не вставлен"));
                        return;
                    }

                    await _navigationService.Navigate<DialogFileExplorerViewModel, FileExplorerDialogModel>(
                        new FileExplorerDialogModel(this, _usbFacade.UsbPath));
                }
                catch (Exception)
                {
                }
            }, TimeSpan.FromSeconds(1)));


        /// <summary>
        /// Example: a code containing "user" gives tempCode.FullCode; any other code is returned
        /// unchanged.
        /// </summary>
        private string GetCode(string code)
        {
            if (code.Contains("user"))
            {
                return tempCode.FullCode;
            }

            return code;
        }

        private bool Validate()
        {
            // Connection settings are checked first. If they fail, the settings dialog is reopened
            // and Name is not checked at all.
            if (!_extendedSetting.ValidateForm())
            {
                OpenExtendSetting.Execute();
                return false;
            }
            if (Name.Validate())
            {
                return true;
            }
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                new MessageDialogModel("Не все поля корректно заполнены"));
            return false;
        }

        public IMvxCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
            {
                if (!Validate())
                {
                    return;
                }

                // DeviceId -1 adds a new device; any other id edits that device. Both paths write
                // TimeOut into the read and the write timeout.
                if (_moduleModel.DeviceId == -1)
                {
                    // The new device's TemplateCode is the selected base code plus the Udid of the
                    // temporary template that holds its parameters.
                    var udid = tempCode.Udid;
                    var res = _managment.AddDevice(new AddDeviceForm()
                        {
                            Name = Name.Value,
                            Address = _extendedSetting.Address.Value,
                            ReadTimeout = _extendedSetting.TimeOut.Value,
                            WriteTimeout = _extendedSetting.TimeOut.Value,
                            Protocol = _extendedSetting.SelectedProtocol.Protocol,
                            TemplateCode = new TemplateCode(TemplateItems.SelectedItem.Value.Code, udid),
                            TcpAddress = _extendedSetting.NetworkAddress.Value,
                            SerialSetup = _extendedSetting.SelectedSerialSetup.SerialSetup,
                            SerialSpeed = (uint)_extendedSetting.SelectedDataRate.DataRateEnum,
                            TcpPort = _extendedSetting.Port.Value,
                        }
                        , DeviceFilter.Input);
                    if (!res.IsError)
                    {
                        // On success the temporary template is only reset, not deleted, because
                        // the new device now refers to it.
                        _managmentTemplate.ResetTempUserTemplate();
                        _navigationService.BackFromInputModule(_moduleModel.BackNavigation, true);
                    }
                    else
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(res.ErrorCode));
                    }
                }
                else
                {
                    // The edit path needs tempCode for its Udid, so a null value stops the save
                    // with a generic error dialog.
                    if (tempCode == null)
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel("Ошибка", "Закрыть"));
                        return;
                    }
                    var editDeviceForm = new EditDeviceForm(_moduleModel.DeviceId) {
                        Id= _moduleModel.DeviceId,
                            Name = Name.Value,
                            Address = _extendedSetting.Address.Value,
                            ReadTimeout = _extendedSetting.TimeOut.Value,
                            WriteTimeout = _extendedSetting.TimeOut.Value,
                            Protocol = _extendedSetting.SelectedProtocol.Protocol,
                            TemplateCode = new TemplateCode(TemplateItems.SelectedItem.Value.Code, tempCode.Udid),
                            TcpAddress = _extendedSetting.NetworkAddress.Value,
                            SerialSetup = _extendedSetting.SelectedSerialSetup.SerialSetup,
                            SerialSpeed = (uint)_extendedSetting.SelectedDataRate.DataRateEnum,
                            TcpPort = _extendedSetting.Port.Value,
                    };

                    var result = _managment.EditDevice(editDeviceForm, DeviceFilter.Input);
                    if (!result.IsError)
                    {
                        // Unlike the add path, a successful edit does not call
                        // ResetTempUserTemplate before going back with true.
                        _navigationService.BackFromInputModule(_moduleModel.BackNavigation, true);
                    }
                    else
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(result.ErrorCode));
                    }
                }
            }, TimeSpan.FromSeconds(1)));

        public IMvxCommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
            {
                // A module that was never saved has nothing to delete, so the page just goes back
                // with false.
                if (_moduleModel.DeviceId != -1)
                {
                    var deviceLm = _managment.CheckDeviceIsUsed(_moduleModel.DeviceId);
                    if (!deviceLm.IsError)
                    {
                        // The question key decides which branch in Close runs: devices used by
                        // channels ask to delete those channels too.
                        if (deviceLm.Data.Any())
                        {
                            linkedChannels = deviceLm.Data;
                            _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(
                                new QuestionDialogModel("delete_module_plus_channels",
                                    "Устройство используется для регистрации. Удалить каналы и устройство?",
                                    this));
                        }
                        else
                        {
                            _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(
                                new QuestionDialogModel("delete_module",
                                    "Удалить устройство?",
                                    this));
                        }
                    }
                    else
                    {
                        // A failed usage check is only reported to App Center Crashes; the user
                        // sees no dialog.
                        Crashes.TrackError(new Exception(deviceLm.Message));
                    }
                }
                else
                {
                    _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                }
            }, TimeSpan.FromSeconds(1)));

        public IMvxCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
            {
                // Same steps as BackCommand.
                DeleteTempUserTemplate();
                _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
            }, TimeSpan.FromSeconds(1)));

        public bool IsEditPage
        {
            get => _isEditPage;
            set
            {
                if (_isEditPage == value)
                {
                    return;
                }

                _isEditPage = value;
                RaisePropertyChanged(nameof(IsEditPage));
            }
        }

        /// <summary>
        /// Reads the current user on every access, so it follows a change of user.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanDeviceManagment;
        
        public async void Close(object result)
        {
            // A new template pick deletes the old temporary template, creates one from the new
            // code and copies its parameters in, following the same steps as InitNewModule.
            if (result is SpinnerObject<ExtendedTemplateInfo> result1)
            {
                DeleteTempUserTemplate();
                TemplateItems.SelectedItem = result1;
                tempCode = _managmentTemplate.CreateTempUserTemplate(TemplateItems.SelectedItem.Value.Code);
                UpdateNewTemplate();
            }

            // A picked file is imported, and nothing else here applies to it.
            if (result is FileItemModel fileModel)
            {
                LoadParametersFromFile(fileModel.FullName);
                return;
            }
            
            if (result is ModuleDialogModel dialogModel)
            {
                _extendedSetting = dialogModel;
            }
            
            // The value is the user's answer: false means the user declined, and nothing is
            // deleted.
            if (result is KeyValuePair<string, bool> kv)
            {
                if (kv.Key == "delete_module")
                {
                    if (!kv.Value)
                    {
                        return;
                    }
                    
                    var result2 = _managment.DeleteDevice(_moduleModel.DeviceId);
                    if (!result2.IsError)
                    {
                        _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                    }
                    else
                    {
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(result2.ErrorCode));
                    }
                }
            }
            
            if (result is KeyValuePair<string, bool> kv1)
            {
                if (kv1.Key == "delete_module_plus_channels")
                {
                    if (!kv1.Value)
                    {
                        return;
                    }

                    // Updates are stopped while the channels and the device are removed, then
                    // restarted with settings resolved from the IoC container. StartUpdate runs
                    // whether or not DeleteDevice succeeds.
                    await _managment.StopUpdate();

                    if (linkedChannels != null)
                    {
                        // Results of DeleteChannel are not checked; DeleteDevice runs after all of
                        // them.
                        foreach (var channel in linkedChannels)
                        {
                            _managment.DeleteChannel(channel);
                        }
                    }

                    var result2 = _managment.DeleteDevice(_moduleModel.DeviceId);
                    _managment.StartUpdate(Mvx.IoCProvider.Resolve<ISettingsFacade>());
                    if (!result2.IsError)
                    {
                        _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                    }
                    else
                    {
                        await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(result2.ErrorCode));
                    }
                }
            }
        }

        private void DeleteTempUserTemplate()
        {
            // The facade's IsNewTemplateCode decides. When it is false, nothing is deleted and the
            // facade is not reset.
            if (_managmentTemplate.IsNewTemplateCode)
            {
                _managmentTemplate.DeleteTempUserTemplate(tempCode);
                _managmentTemplate.ResetTempUserTemplate();
            }
        }
    }
}
