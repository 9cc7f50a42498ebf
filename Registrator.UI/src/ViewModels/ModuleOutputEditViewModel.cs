/*
 * Creates or edits an output-module device: the chosen template, the connection settings and the
 * template's parameter list, saved through the management facade. Prepare stores a
 * ModuleEditModel, and Initialize picks one of four setup paths from its DeviceId (-1 meaning a
 * new device) and IsRestore. Parameter edits go to a temporary user template whose code is held in
 * the static _tempCode. UpdateTemplate reloads the template data and refills the protocol choices
 * and the Parameters list. Dialogs report back through Close, and going to the parameter editor
 * first packs the form into a new ModuleEditModel so the restore paths can rebuild it on return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Models.Spinner;
using Registrator.UI.Validation.Rules;
using DeviceConfig = Registrator.Core.Models.LowLevelModels.DeviceConfig;


namespace Registrator.UI.ViewModels
{
    public class ModuleOutputEditViewModel : MvxViewModel<ModuleEditModel>, IToolbar, IDialogClose, IButtonCommands, IRecyclerItem
    {
        #region Fields

        private readonly ICustomNavigation _navigationService;
        private readonly ITemplateManagmentFacade _managmentTemplate;
        private readonly IManagmentFacade _managment;
        private readonly IUserManager _userManager;

        /// <summary>
        /// Static, so every instance of this view model shares it. It holds the temporary template
        /// code for a new device, or the device's stored template code when editing. Neither
        /// restore path assigns it, so they rely on the value set before the editor was opened.
        /// </summary>
        private static TemplateCode _tempCode;

        /// <summary>
        /// Set by Prepare and replaced by EditParamCommand with a snapshot of the form. A DeviceId
        /// of -1 selects the add path in SaveCommand and the new-module paths in Initialize.
        /// </summary>
        private ModuleEditModel _moduleModel;

        /// <summary>
        /// Connection settings shown by ModuleDialogViewModel. Close replaces the whole object when
        /// that dialog returns a ModuleDialogModel.
        /// </summary>
        private ModuleDialogModel _extendedSetting;

        private Registrator.UI.Validation.Rules.ValidationObject<string> _name;

        private MvxObservableCollection<ModuleParametersSettingModel> _parameters;

        #endregion

        #region Constructor

        public ModuleOutputEditViewModel(ITemplateManagmentFacade managmentTemplate,
            IManagmentFacade managment, ICustomNavigation customNavigation, IUserManager userManager)
        {
            _navigationService = customNavigation;
            _userManager = userManager;
            _managmentTemplate = managmentTemplate;
            _managment = managment;
            // The spinner gets this view model as well. Close handles a
            // SpinnerObject<ExtendedTemplateInfo> result by switching to that template.
            TemplateItems = new SpinnerModel<ExtendedTemplateInfo>(_navigationService, this, "Тип модуля");
            Parameters = new MvxObservableCollection<ModuleParametersSettingModel>();
            Name = new Registrator.UI.Validation.Rules.ValidationObject<string>(true);
            // Validate checks this rule through Name.Validate() before any save.
            Name.Validations.Add(new NameLengthRule());
        }

        #endregion

        #region Properties

        public Registrator.UI.Validation.Rules.ValidationObject<string> Name
        {
            get => _name;
            set
            {
                if (Equals(_name, value))
                {
                    return;
                }

                _name = value;
                // Replacing the Name object also raises change for both commands, so bindings that
                // depend on Name read them again.
                RaisePropertyChanged(() => EditParamCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Name);
            }
        }


        public bool IsEditable => false;

        /// <summary>
        /// A public field assigned once in the constructor, so replacing it would raise no change
        /// notification.
        /// </summary>
        public SpinnerModel<ExtendedTemplateInfo> TemplateItems;

        public MvxObservableCollection<ModuleParametersSettingModel> Parameters
        {
            get => _parameters;
            set
            {
                if (Equals(_parameters, value))
                {
                    return;
                }

                _parameters = value;
                RaisePropertyChanged(() => Parameters);
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so _moduleModel is set before Initialize
        /// reads it.
        /// </summary>
        public override void Prepare(ModuleEditModel parameter)
        {
            _moduleModel = parameter;
        }

        public override async System.Threading.Tasks.Task Initialize()
        {
            // Created only when absent, so a settings object that already exists is kept.
            if(_extendedSetting == null)
            {
                _extendedSetting = new ModuleDialogModel();
            }

            // The four cases: -1 without restore builds a fresh module, -1 with restore rebuilds a
            // new module after the parameter editor, any other id with restore rebuilds an
            // existing device after the editor, and any other id without restore loads the device.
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
                IsEditPage = true;
                EditModule();
            }

            // The check runs after the form is filled, so the message dialog opens over a
            // populated page. Its text comes from the current user's locale.
            if (!HavePermission)
            {
                await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                    new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
            }
        }

        /// <summary>
        /// Loads the templates of output modules and starts from the first one. A
        /// temporary user template is created from it, so parameter edits go to that copy and not
        /// to the shared template. With an empty template list, SelectedItem is null and the call
        /// on line 154 throws.
        /// </summary>
        private void InitNewModule()
        {
            var templateList = _managmentTemplate.GetTemplates(DeviceFilter.Output).ToList();

            TemplateItems.AddRange(templateList);
            TemplateItems.SelectedItem = TemplateItems.Items.FirstOrDefault();
            _tempCode = _managmentTemplate.CreateTempUserTemplate(TemplateItems.SelectedItem.Value.Code);
            UpdateNewTemplate();
        }

        /// <summary>
        /// Rebuilds an unsaved module from the snapshot that EditParamCommand stored. It creates no
        /// new temporary template and reuses the static _tempCode.
        /// </summary>
        private void RestoreNewModule()
        {
            Name.Value = _moduleModel.GetData().Name;
            _extendedSetting.Address.Value = _moduleModel.GetData().Adders;
            _extendedSetting.TimeOut.Value = _moduleModel.GetData().TimeOut;
            _extendedSetting.NetworkAddress.Value = _moduleModel.GetData().TcpAddress;
            _extendedSetting.Port.Value = _moduleModel.GetData().TcpPort;
            _extendedSetting.SelectedSerialSetup =
                new SpinnerSerialSetup(_moduleModel.GetData().SerialSetup);
            _extendedSetting.SelectedDataRate =
                new SpinnerDataRate(_moduleModel.GetData().SerialSpeed);

            TemplateItems.Clear();

            // The same filter as InitNewModule, so TemplateIndex points at the same template.
            foreach (var item in _managmentTemplate.GetTemplates(DeviceFilter.Output))
            {
                TemplateItems.Add(item);
            }

            // Replaces the entry at the saved index with info for the stored code, which is
            // _tempCode.FullCode from the snapshot, so the spinner shows the edited temporary
            // template in place of the original.
            TemplateItems.Items[_moduleModel.GetData().TemplateIndex] =
                new SpinnerObject<ExtendedTemplateInfo>(
                    _managmentTemplate.GetTemplateInfo(
                        TemplateCode.Parse(_moduleModel.GetData().TemplateCode)));
            TemplateItems.SelectedItem =
                TemplateItems.Items[_moduleModel.GetData().TemplateIndex];
            // Passing true makes UpdateTemplate load _tempCode.FullCode, so parameter edits made
            // in the editor appear.
            UpdateTemplate(true);

            // The protocol list is rebuilt after UpdateTemplate. ProtocolIndex is a position in
            // ProtocolItems as computed in EditParamCommand, so it matches only while
            // SupportedProtocols keeps the same order.
            var protocolList = TemplateItems.SelectedItem.Value.SupportedProtocols
                .Select(x => new SpinnerProtocol(x)).ToList();

            _extendedSetting.ProtocolItems =
                new System.Collections.ObjectModel.ObservableCollection<SpinnerProtocol>(
                    protocolList);

            _extendedSetting.SelectedProtocol =
                protocolList[_moduleModel.GetData().ProtocolIndex];
        }

        /// <summary>
        /// Rebuilds an existing device after a round trip through the parameter editor.
        /// </summary>
        private void RestoreEditModule()
        {
            _managmentTemplate.ResetTempUserTemplate();
            Name.Value = _moduleModel.GetData().Name;
            // Both existing-device paths set IsSaveModel. The new-module paths leave it unchanged.
            _extendedSetting.IsSaveModel = true;
            _extendedSetting.Address.Value = _moduleModel.GetData().Adders;
            _extendedSetting.TimeOut.Value = _moduleModel.GetData().TimeOut;
            _extendedSetting.NetworkAddress.Value = _moduleModel.GetData().TcpAddress;
            _extendedSetting.Port.Value = _moduleModel.GetData().TcpPort;
            _extendedSetting.SelectedSerialSetup =
                new SpinnerSerialSetup(_moduleModel.GetData().SerialSetup);
            _extendedSetting.SelectedDataRate =
                new SpinnerDataRate(_moduleModel.GetData().SerialSpeed);

            var template =
                _managmentTemplate.GetTemplateInfo(
                    TemplateCode.Parse(_moduleModel.GetData().TemplateCode));
            // TemplateItems starts empty in the constructor, so after this Add the list holds one
            // item. The saved TemplateIndex of an existing device comes from IndexOf on such a
            // list, so it is 0 here.
            TemplateItems.Add(template);
            TemplateItems.SelectedItem = TemplateItems.Items[_moduleModel.GetData().TemplateIndex];
            UpdateTemplate(true);

            var protocolList = TemplateItems.SelectedItem.Value.SupportedProtocols
                .Select(x => new SpinnerProtocol(x)).ToList();


            _extendedSetting.ProtocolItems =
                new System.Collections.ObjectModel.ObservableCollection<SpinnerProtocol>(
                    TemplateItems.SelectedItem.Value.SupportedProtocols
                        .Select(x => new SpinnerProtocol(x)).ToList());

            _extendedSetting.SelectedProtocol = protocolList[_moduleModel.GetData().ProtocolIndex];
        }

        /// <summary>
        /// Loads the device by id. If GetDevice reports an error, the form stays empty and
        /// _tempCode keeps its previous value.
        /// </summary>
        private void EditModule()
        {
            _managmentTemplate.ResetTempUserTemplate();

            var result = _managment.GetDevice(_moduleModel.DeviceId);

            if (!result.IsError)
            {
                DeviceConfig device = result.Data;

                Name.Value = device.Name;

                _extendedSetting.IsSaveModel = true;
                _extendedSetting.Address.Value = device.Address;
                _extendedSetting.TimeOut.Value = device.ReadTimeout;
                _extendedSetting.NetworkAddress.Value = device.TcpAddress;
                _extendedSetting.Port.Value = device.TcpPort;

                _extendedSetting.SelectedSerialSetup =
                    new SpinnerSerialSetup(device.SerialSetup);
                _extendedSetting.SelectedDataRate =
                    new SpinnerDataRate((DataRateEnum)device.SerialSpeed);
                // Set before UpdateTemplate, which keeps a matching entry from the supported list
                // or falls back to the first one.
                _extendedSetting.SelectedProtocol = new SpinnerProtocol(device.Protocol);
                var template = _managmentTemplate
                    .GetTemplateInfo(TemplateCode.Parse(device.TemplateCode.DeviceCode));
                TemplateItems.Add(template);
                // LastOrDefault is the template added on the line above.
                TemplateItems.SelectedItem = TemplateItems.Items.LastOrDefault();
                _tempCode = result.Data.TemplateCode;
                // UpdateTemplate(true) already fills Parameters from _tempCode.FullCode, loaded
                // with the false flag.
                UpdateTemplate(true);

                // Loads the template a second time with the true flag. On success LoadParameters
                // clears the list and refills it with the template's own IsEditable value,
                // replacing the rows built above.
                var tempResult = _managmentTemplate.LoadTemplate(device.TemplateCode.FullCode, true);

                if (!tempResult.IsError)
                {
                    var parameters = tempResult.Data.Parameters;
                    LoadParameters(parameters, template.IsEditable);
                }
            }
        }

        /// <summary>
        /// Loads the selected template's data and copies its parameters into the temporary template
        /// under _tempCode.FullCode. If the load fails, nothing is copied.
        /// </summary>
        private void UpdateNewTemplate()
        {
            var result = UpdateTemplate();

            if (result == null)
            {
                return;
            }

            _managmentTemplate.AddParameters(_tempCode.FullCode, result.Parameters);
        }

        /// <summary>
        /// Returns the loaded template, or null when LoadTemplate reports an error. In that case
        /// the protocol list has already been cleared and Parameters are left as they were.
        /// </summary>
        private Registrator.Core.Models.TemplateModels.Template UpdateTemplate(bool isEditable = false)
        {
            _extendedSetting.ProtocolItems?.Clear();
            var code = TemplateItems.SelectedItem.Value.Code;

            // The selected template's own code is used unless it contains "user" or isEditable is
            // true; in either case the temporary code is loaded.
            if (code.Contains("user") | isEditable)
            {
                code = _tempCode.FullCode;
            }

            var result = _managmentTemplate.LoadTemplate(code, false);

            if (result.IsError)
            {
                return null;
            }

            Core.Models.TemplateModels.Template template = result.Data;

            foreach (var protocol in TemplateItems.SelectedItem.Value.SupportedProtocols)
            {
                _extendedSetting.ProtocolItems.Add(new SpinnerProtocol(protocol));
            }

            // The selection is resolved three ways: with none chosen, the first entry; with one
            // not in the new list, the first entry; otherwise the new list's entry with the same
            // Protocol, so the selection refers to an object in the current list. Each branch
            // needs at least one supported protocol.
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
                _extendedSetting.SelectedProtocol = _extendedSetting.ProtocolItems.FirstOrDefault(it=>it.Protocol == _extendedSetting.SelectedProtocol.Protocol) ??
                                                    _extendedSetting.ProtocolItems.First();
            }

            // Defaults of 8N2 and 1200 apply only when nothing is chosen, so values restored from
            // a device or snapshot are kept.
            if (_extendedSetting.SelectedSerialSetup == null)
            {
                _extendedSetting.SelectedSerialSetup =
                    new SpinnerSerialSetup(SerialSetup._8N2);
            }

            if (_extendedSetting.SelectedDataRate == null)
            {
                _extendedSetting.SelectedDataRate = new SpinnerDataRate(DataRateEnum.Speed1200);
            }

            var parameters = template.Parameters;
            LoadParameters(parameters, TemplateItems.SelectedItem.Value.IsEditable);
            return template;
        }

        /// <summary>
        /// Rows are sorted by Address and numbered from 1. For example, addresses 40, 10 and 20
        /// become rows 1:10, 2:20 and 3:40. Each row receives this view model, whose OnClick
        /// forwards to EditParamCommand.
        /// </summary>
        private void LoadParameters(List<Core.Models.TemplateModels.Parameter> parameters, bool isEditable)
        {
            Parameters.Clear();
            var count = 0;

            foreach (Core.Models.TemplateModels.Parameter template in parameters.OrderBy(x=>x.Address))
            {
                count++;
                Parameters.Add(new ModuleParametersSettingModel(count, template.Address,
                    template.ToModbusParameter(), isEditable, this));
            }
        }

        #endregion

        #region SwipeToBackBtn

        private MvxRelayCommand _backCommand;

        public IMvxCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                        {
                            // The temporary template is removed before leaving, and false is
                            // passed as the navigation result.
                            DeleteTempUserTemplate();
                            _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                        },
                        TimeSpan.FromSeconds(1)));
            }

        }

        #endregion

        #region OpenExtendedSetting

        private MvxRelayCommand _openExtendSetting;
        private bool _isEditPage;

        public IMvxCommand OpenExtendSetting
        {
            get
            {
                return _openExtendSetting ?? (_openExtendSetting = new MvxRelayCommand(() =>
                        {
                            // The rate and serial-setup lists are built on the first open only and
                            // reused afterwards.
                            if (_extendedSetting.DataRateItems == null ||
                                _extendedSetting.SerialSetupItems == null)
                            {
                                _extendedSetting.DataRateItems =
                                    new System.Collections.ObjectModel.ObservableCollection<
                                        SpinnerDataRate>(
                                        SpinnerDataRate.GetDataRateList());
                                _extendedSetting.SerialSetupItems =
                                    new System.Collections.ObjectModel.ObservableCollection<
                                        SpinnerSerialSetup>(
                                        SpinnerSerialSetup.GetSerialSetupList());
                            }

                            // Lets the dialog hand its result back to Close, which takes a
                            // ModuleDialogModel as the new settings.
                            _extendedSetting.DialogClose = this;

                            _navigationService.Navigate<ModuleDialogViewModel, ModuleDialogModel>(
                                _extendedSetting);
                        },
                        TimeSpan.FromSeconds(1)));
            }

        }

        /// <summary>
        /// Connection settings are checked first, and a failure reopens the settings dialog. Only
        /// then is the name checked, and a failure there shows a message. The method returns true
        /// only when both pass.
        /// </summary>
        private bool Validate()
        {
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
                new MessageDialogModel("Не все поля заполнены корректно"));
            return false;
        }

        #endregion

        #region EditParamModbus

        private MvxRelayCommand _editParamCommand;

        public IMvxCommand EditParamCommand
        {
            get
            {
                // The argument is cast to ModbusParameter, which is the parameter of the row that
                // was clicked.
                return _editParamCommand ?? (_editParamCommand = new MvxRelayCommand((arg) =>
                    {
                        var name = Name.Value;
                        var address = _extendedSetting.Address.Value;
                        var timeOut = _extendedSetting.TimeOut.Value;
                        // Finds the position of the selected protocol in ProtocolItems by its
                        // Protocol value. For example, with items A, B and C and B selected, the
                        // index is 1.
                        var protocolIndex = _extendedSetting.ProtocolItems.Select((x, i) => new
                            {x, i}).First(collect => collect.x.Protocol == _extendedSetting.SelectedProtocol.Protocol).i;
                        var templateIndex = TemplateItems.Items.IndexOf(TemplateItems.SelectedItem);
                        var tcpAddress = _extendedSetting.NetworkAddress.Value;

                        // Snapshot of the current form. TemplateCode holds _tempCode.FullCode, and
                        // the restore paths parse it back with TemplateCode.Parse.
                        _moduleModel = new ModuleEditModel(_moduleModel.BackNavigation,
                            _moduleModel.DeviceId,
                            name, address, timeOut, protocolIndex, _tempCode.FullCode, templateIndex,
                            _extendedSetting.SelectedSerialSetup.SerialSetup,
                            tcpAddress, _extendedSetting.SelectedDataRate.DataRateEnum, _extendedSetting.Port.Value);

                        _navigationService.Navigate<LightParamEditViewModel, LightParamEditModel>(
                            new LightParamEditModel(_moduleModel, true,
                                TemplateItems.SelectedItem.Value.IsEditable, (ModbusParameter) arg));
                    },
                    TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Row clicks arrive here through IRecyclerItem and run the same command as the edit
        /// binding.
        /// </summary>
        public void OnClick(object arg)
        {
            EditParamCommand.Execute(arg);
        }

        #endregion

        #region SaveCommand

        private MvxRelayCommand _saveCommand;

        public IMvxCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
                        {
                            // Nothing is sent to the facade unless both checks in Validate pass.
                            if (Validate() == false)
                            {
                                return;
                            }

                            if (_moduleModel.DeviceId == -1)
                            {
                                // A new device's template code combines the selected template's
                                // Code with the temporary template's Udid. The read and write
                                // timeouts both take the single TimeOut value.
                                var templateCode = _tempCode.Udid;

                                var result = _managment.AddDevice(new AddDeviceForm
                                    {
                                        Name = Name.Value,
                                        Address = _extendedSetting.Address.Value,
                                        ReadTimeout = _extendedSetting.TimeOut.Value,
                                        WriteTimeout = _extendedSetting.TimeOut.Value,
                                        Protocol = _extendedSetting.SelectedProtocol.Protocol,
                                        TemplateCode = new TemplateCode(
                                            TemplateItems.SelectedItem.Value.Code, templateCode),
                                        TcpAddress = _extendedSetting.NetworkAddress.Value,
                                        SerialSetup = _extendedSetting.SelectedSerialSetup.SerialSetup,
                                        SerialSpeed = (uint)_extendedSetting.SelectedDataRate.DataRateEnum,
                                        TcpPort = _extendedSetting.Port.Value
                                    },
                                    DeviceFilter.Output);

                                if (!result.IsError)
                                {
                                    // After a successful add the temporary template is only reset,
                                    // not deleted, and the page returns with true.
                                    _managmentTemplate.ResetTempUserTemplate();
                                    _navigationService.BackFromInputModule(
                                        _moduleModel.BackNavigation, true);
                                }
                                else
                                {
                                    _navigationService.Navigate<MessageDialogViewModel,
                                        MessageDialogModel>(
                                        new MessageDialogModel(result.ErrorCode));
                                }
                            }
                            else
                            {
                                // The edit path needs _tempCode, which EditModule assigns only
                                // when GetDevice succeeds.
                                if (_tempCode == null)
                                {
                                    _navigationService
                                        .Navigate<MessageDialogViewModel, MessageDialogModel>(
                                            new MessageDialogModel("Ошибка", "Закрыть"));
                                    return;
                                }

                                // The edit form sends the whole _tempCode, unlike the add path,
                                // which builds a new TemplateCode.
                                var tempCode = _tempCode;
                                var form = new EditDeviceForm(_moduleModel.DeviceId)
                                {
                                    Id = _moduleModel.DeviceId,
                                    Name = Name.Value,
                                    Address = _extendedSetting.Address.Value,
                                    ReadTimeout = _extendedSetting.TimeOut.Value,
                                    WriteTimeout = _extendedSetting.TimeOut.Value,
                                    Protocol = _extendedSetting.SelectedProtocol.Protocol,
                                    TemplateCode = tempCode,
                                    TcpAddress = _extendedSetting.NetworkAddress.Value,
                                    SerialSetup = _extendedSetting.SelectedSerialSetup.SerialSetup,
                                    SerialSpeed = (uint)_extendedSetting.SelectedDataRate.DataRateEnum,
                                    TcpPort = _extendedSetting.Port.Value
                                };

                                var result = _managment.EditDevice(form, DeviceFilter.Output);

                                if (!result.IsError)
                                {
                                    _navigationService.BackFromInputModule(
                                        _moduleModel.BackNavigation, true);
                                }
                                else
                                {
                                    _navigationService.Navigate<MessageDialogViewModel,
                                        MessageDialogModel>(
                                        new MessageDialogModel(result.ErrorCode));
                                }
                            }
                        },
                        TimeSpan.FromSeconds(1)));
            }
        }

        #endregion

        #region SwipeToDeleteBtn

        private MvxRelayCommand _deleteCommand;

        public IMvxCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
                        {
                            // An existing device needs confirmation. The key "delete_module" and
                            // this view model go to the dialog, and the answer comes back to Close
                            // as a KeyValuePair with that key. A new module simply goes back.
                            if (_moduleModel.DeviceId != -1)
                            {
                                _navigationService.Navigate<QuestionDialogViewModel,
                                    QuestionDialogModel>(
                                    new QuestionDialogModel("delete_module",
                                        "Удалить устройство?", this));
                            }
                            else
                            {
                                _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                            }
                        },
                        TimeSpan.FromSeconds(1)));
            }

        }
        #endregion

        #region SwipeToCancel

        private MvxRelayCommand _cancelCommand;

        public IMvxCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
                        {
                            // Same steps as BackCommand: the temporary template is removed before
                            // navigating back with false.
                            DeleteTempUserTemplate();
                            _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                        },
                        TimeSpan.FromSeconds(1)));
            }

        }

        #endregion

        #region Properties

        /// <summary>
        /// Initialize sets this to true for both existing-device paths and false for both
        /// new-module paths.
        /// </summary>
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
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Read from the current user each time it is accessed.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanDeviceManagment;
        #endregion

        /// <summary>
        /// Receives results from several dialogs; each if matches a different result type.
        /// </summary>
        public void Close(object result)
        {
            if (result is SpinnerObject<ExtendedTemplateInfo> info)
            {
                // Switching templates discards the old temporary template, creates a new one from
                // the chosen template's code, and copies that template's parameters into it.
                DeleteTempUserTemplate();
                TemplateItems.SelectedItem = info;
                _tempCode = _managmentTemplate.CreateTempUserTemplate(TemplateItems.SelectedItem.Value.Code);

                UpdateNewTemplate();
            }

            if (result is ExtendedTemplateInfo)
            {
                // An ExtendedTemplateInfo result reloads the current template and keeps the same
                // temporary code.
                UpdateTemplate();
            }

            if (result is ModuleDialogModel setting)
            {
                _extendedSetting = setting;
            }

            if (result is KeyValuePair<string, bool> pair)
            {
                if (pair.Key == "delete_module")
                {
                    // A false answer leaves the device and the page as they are.
                    if (!pair.Value)
                    {
                        return;
                    }

                    var uid = _moduleModel.DeviceId;
                    // The device is deleted by the same id this page was opened with.
                    var deleteResult = _managment.DeleteDevice(uid);

                    if (!deleteResult.IsError)
                    {
                        _navigationService.BackFromInputModule(_moduleModel.BackNavigation, false);
                    }
                    else
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(deleteResult.ErrorCode));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the template named by _tempCode and resets the facade's state, only when the
        /// facade's IsNewTemplateCode is true. Otherwise it does nothing.
        /// </summary>
        private void DeleteTempUserTemplate()
        {
            if (_managmentTemplate.IsNewTemplateCode)
            {
                _managmentTemplate.DeleteTempUserTemplate(_tempCode);
                _managmentTemplate.ResetTempUserTemplate();
            }
        }


    }
}
