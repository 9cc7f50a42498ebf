/*
 * Drives the page that creates or edits a channel. It loads free channel numbers, input devices
 * and each device's free parameters from the management facade into three spinner models, and
 * sends the user's choices as an add form or an edit form. Prepare stores the navigation key and
 * the channel, and Initialize then fills Model in one of four ways: a blank new channel, a new
 * channel with a preset number, a model cached in the single model, or an existing channel.
 * Picking a module rebuilds the register list, and ValidateModel writes the spinner state back
 * into Model before the relays page opens or a save runs. A non-null Model.InitModel marks add
 * mode; Cancel, Back, Delete and ViewDestroy hand it back through DeInitAddChannel, and a
 * successful save stops ViewDestroy from doing so.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Models.Spinner;
using Registrator.UI.SingleModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Implements IDialogClose so the colour, question and spinner dialogs can pass their results
    /// back through Close.
    /// </summary>
    public class ChannelEditViewModel : MvxViewModel<KeyValuePair<BackChannelNavigation, Channel>>, IToolbar, IDialogClose, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly IRelayManagmentFacade _relayManagment;
        private readonly ITemplateManagmentFacade _templateManagment;
        private readonly ISingleModel _singleModel;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Set only by Prepare when a channel is passed in; Initialize uses it being null, and its
        /// Id being 0, to choose between the create and edit paths.
        /// </summary>
        private Channel _channel;
        private ChannelEditModel _model;

        /// <summary>
        /// Модель редактирования
        /// </summary>
        public ChannelEditModel Model
        {
            get => _model;
            set
            {
                // The check is by Equals, so assigning the same instance raises nothing. Bindings
                // for MeasureType and the commands read through Model, so they are re-raised
                // whenever Model is replaced.
                if (Equals(_model, value))
                    return;
                _model = value;
                RaisePropertyChanged(() => MeasureType);
                RaisePropertyChanged(() => LoadColorsSet);
                RaisePropertyChanged(() => OpenRelaysSettingCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => BackCommand);
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Always holds the four rows built in the constructor; Initialize only fills in the Output
        /// and Type of the rows that match a relay's number.
        /// </summary>
        private MvxObservableCollection<ChannelRelayItem> _channelRelays;

        /// <summary>
        /// Список реле
        /// </summary>
        public MvxObservableCollection<ChannelRelayItem> ChannelRelays
        {
            get => _channelRelays;
            set
            {
                if (Equals(_channelRelays, value))
                    return;
                _channelRelays = value;
                RaisePropertyChanged(() => ChannelRelays);
            }
        }

        private SpinnerModel<SpinnerDeviceConfig> _moduleItems = null;

        /// <summary>
        /// Список модулей для спинера
        /// </summary>
        public SpinnerModel<SpinnerDeviceConfig> ModuleItems
        {
            get => _moduleItems;
            set
            {
                if (Equals(_moduleItems, value))
                    return;
                _moduleItems = value;
                RaisePropertyChanged(() => OpenRelaysSettingCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => ModuleItems);
            }
        }

        private SpinnerModel<RegisterModel> _registerItems = null;

        /// <summary>
        /// Список регистров для спинера
        /// </summary>
        public SpinnerModel<RegisterModel> RegisterItems
        {
            get => _registerItems;
            set
            {
                if (Equals(_registerItems, value))
                    return;
                _registerItems = value;
                RaisePropertyChanged(() => OpenRelaysSettingCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => RegisterItems);
            }
        }

        private SpinnerModel<int> _numberItems = null;

        /// <summary>
        /// Список доступных номеров каналов
        /// </summary>
        public SpinnerModel<int> NumberItems
        {
            get => _numberItems;
            set
            {
                if (Equals(_numberItems, value))
                    return;
                _numberItems = value;
                RaisePropertyChanged(() => OpenRelaysSettingCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => NumberItems);
            }
        }

        /// <summary>
        /// Starts as an empty spinner object rather than null, so UpdateNewRegister and
        /// ValidateModel can read SelectedModule.Value before any module is chosen.
        /// </summary>
        private SpinnerObject<SpinnerDeviceConfig> _selectedModule = new SpinnerObject<SpinnerDeviceConfig>();

        /// <summary>
        /// Выбранный модуль
        /// </summary>
        public SpinnerObject<SpinnerDeviceConfig> SelectedModule
        {
            get => _selectedModule;
            set
            {
                if (Equals(_selectedModule, value))
                    return;
                _selectedModule = value;
                RaisePropertyChanged(() => OpenRelaysSettingCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged();
                // Each new module selection rebuilds the register spinner from that device's free
                // parameters.
                UpdateNewRegister();
            }
        }

        /// <summary>
        /// Ед. измерения
        /// </summary>
        public string MeasureType
        {
            get => Model.MeasureType;
            set
            {
                // The comparison is against the stored value before truncation, so an input of
                // seven or more characters whose first six match the stored text is still written
                // and raised again.
                if (String.Equals(MeasureType, value, StringComparison.Ordinal))
                    return;
                // Units are cut to at most six characters, for example "celsius" (7 chars) is
                // stored as "celsiu"; null passes through unchanged.
                Model.MeasureType = value?.Length > 6 ? value.Substring(0, 6) : value;
                RaisePropertyChanged();
            }
        }

        public ChannelEditViewModel(IManagmentFacade managment,
            ISingleModel singleModel,
            IRelayManagmentFacade relayManagment,
            ITemplateManagmentFacade templateManagment,
            ICustomNavigation customNavigation,
            IUserManager userManager)
        {
            _navigationService = customNavigation;
            _managment = managment;
            _singleModel = singleModel;
            _relayManagment = relayManagment;
            _templateManagment = templateManagment;
            _userManager = userManager;

            // The module and number spinners receive this view model as their second argument,
            // while the register spinner receives null.
            ModuleItems = new SpinnerModel<SpinnerDeviceConfig>(_navigationService, this, "Модуль");
            RegisterItems = new SpinnerModel<RegisterModel>(_navigationService, null, "Параметр");
            NumberItems = new SpinnerModel<int>(_navigationService, this, "Номер канала");

            // Relay rows are fixed at numbers 1 to 4; relays with any other number are skipped in
            // Initialize.
            var relayList = new MvxObservableCollection<ChannelRelayItem>();

            relayList.Add(new ChannelRelayItem(1));
            relayList.Add(new ChannelRelayItem(2));
            relayList.Add(new ChannelRelayItem(3));
            relayList.Add(new ChannelRelayItem(4));
            ChannelRelays = relayList;
        }

        public override void Prepare(KeyValuePair<BackChannelNavigation, Channel> parameter)
        {
            // The back-navigation target is stored before the rest, so CloseView can use it
            // however the page is left.
            _navigationService.BackChannelNavigation = parameter.Key;

            // The cached edit model is cleared on every fresh navigation; the restore branch of
            // Initialize only applies when a cached model is present at that point.
            _singleModel.ClearChannelEditModel();
            // With no channel, Model is reset and _channel stays null, which sends Initialize to
            // the new-channel or restore branch.
            if (parameter.Value == null)
            {
                Model = null;
                return;
            }
            IsEditPage = true;
            _channel = parameter.Value;
        }

        /// <inheritdoc />
        public override async Task Initialize()
        {
            // Branches: no channel and no cache gives a blank new channel; a channel with Id 0 and
            // no cache gives a new channel with its number preselected; no channel but a cache
            // restores the cached state; anything else edits the channel.
            if (_channel == null && _singleModel.GetChannelEditModel() == null)
            {
                IsEditPage = false;
                NewChannel();
            }
            else if (_channel != null && _channel.Id == 0 && _singleModel.GetChannelEditModel() == null)
            {
                // A channel with Id 0 only carries a requested number; all other data comes from
                // InitAddChannel.
                IsEditPage = false;
                NewChannel(_channel.Number);
            }
            else if (_channel == null && _singleModel.GetChannelEditModel() != null)
            {
                // IsEditPage is derived from the cached model's Id, so returning from the relays
                // page keeps the same mode: Id 0 means add.
                Model = _singleModel.GetChannelEditModel();
                IsEditPage = Model.Id != 0;
                Restore();
            }
            else
            {
                // This branch also covers a channel together with a cached model, and then the
                // channel's stored data wins over the cache.
                IsEditPage = true;
                EditChannel();
            }


            // Runs after every branch, because Model.Id is only known once Model is built. Each
            // failing device opens its own error dialog in turn, and the loop goes on with the
            // next relay.
            foreach (var relay in _relayManagment.GetRelaysByChannel(Model.Id))
            {
                var device = _managment.GetDevice(relay.DeviceId);
                if (device.IsError)
                {
                    await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                        new MessageDialogModel(device.ErrorCode));
                    continue;
                }

                // Rows are matched by relay number; a relay number outside 1 to 4 finds no row and
                // is ignored.
                var item = ChannelRelays.FirstOrDefault(x => x.Number == relay.Number);
                if (item == null) continue;
                // GetParameterName loads the device again and reads the parameter's localized name
                // from its template, or falls back to the raw code.
                item.Output = LocalizeWorker.GetLocale(GetParameterName(device.Data.Id, relay.ParameterCode));
                item.Type = device.Data.Name;
            }

            // The permission check runs after the page is already filled, so a user without
            // channel rights sees the data and a message dialog on top of it.
            var user = _userManager.ActualUser;
            if (user == null || !user.CanChannelManagment)
            {
                await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                    new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
                return;
            }
        }

        private void NewChannel()
        {
            // A model built from InitAddChannel carries an InitModel, which SaveCommand reads as
            // add mode and which must later be handed back through DeInitAddChannel or AddChannel.
            Model = new ChannelEditModel(_managment.InitAddChannel());

            // If either lookup fails, the matching spinner stays empty and Model keeps whatever
            // the constructor gave it for that list.
            var emptyNumbers = _managment.GetEmptyNumbers();
            var devices = _managment.GetDevices(DeviceFilter.Input);

            if (!emptyNumbers.IsError)
            {
                Model.Channels = new List<int>(emptyNumbers.Data);
                NumberItems.ReplaceAll(Model.Channels);
                // The first free number is preselected; this relies on the free-number list being
                // non-empty.
                NumberItems.SelectedItem = NumberItems.Items.First();
            }

            if (!devices.IsError)
            {
                Model.Modules = new List<SpinnerDeviceConfig>();
                foreach (var module in devices.Data)
                {
                    // Model must already be assigned here, because CheckFormEmptyParam reads
                    // Model.SelectedRegister.
                    Model.Modules.Add(new SpinnerDeviceConfig(module.Id, module.Name, CheckFormEmptyParam(module)));
                }

                // Devices that still have a free parameter come first (true sorts before false in
                // a descending order), then come the rest, ordered by the key Helpers.PadNumbers
                // builds from the name.
                ModuleItems.ReplaceAll(Model.Modules
                    .OrderByDescending(x => x.HaveEmptyParam)
                    .ThenBy(x => Helpers.PadNumbers(x.Name)).ToList());

                // Setting SelectedModule runs UpdateNewRegister; for a new model SelectedRegister
                // is not set, so the register list is filled without a selection.
                SelectedModule = ModuleItems.Items.First();
                ModuleItems.SelectedItem = ModuleItems.Items.First();
            }

            // Picks the first colour whose flag is true; if none is, Key is null and the model
            // keeps its initial colour.
            var firstFreeColor =
                _managment.GetEmptyColorsForChannels().FirstOrDefault(x => x.Value).Key;
            if (firstFreeColor != null)
            {
                Model.ChannelColor = firstFreeColor;
            }
        }

        /// <summary>
        /// Same steps as NewChannel(), except that the requested number is preselected instead of
        /// the first free one.
        /// </summary>
        private void NewChannel(int number)
        {
            Model = new ChannelEditModel(_managment.InitAddChannel());
            Model.SelectedChannelNumber = number;

            var emptyNumbers = _managment.GetEmptyNumbers();
            var devices = _managment.GetDevices(DeviceFilter.Input);

            if (!emptyNumbers.IsError)
            {
                Model.Channels = new List<int>(emptyNumbers.Data);
                NumberItems.ReplaceAll(Model.Channels);
                // If the requested number is not among the free numbers, the number spinner is
                // left without a selection and ValidateModel will then fail.
                var channel = NumberItems.Items.FirstOrDefault(x => x?.Value == Model.SelectedChannelNumber);
                if (channel != null)
                {
                    NumberItems.SelectedItem = channel;
                }
            }

            if (!devices.IsError)
            {
                Model.Modules = new List<SpinnerDeviceConfig>();
                foreach (var module in devices.Data)
                {
                    Model.Modules.Add(new SpinnerDeviceConfig(module.Id, module.Name, CheckFormEmptyParam(module)));
                }

                ModuleItems.ReplaceAll(Model.Modules.OrderByDescending(x => x.HaveEmptyParam)
                    .ThenBy(x => Helpers.PadNumbers(x.Name)).ToList());

                SelectedModule = ModuleItems.Items.First();
                ModuleItems.SelectedItem = ModuleItems.Items.First();
            }

            var firstFreeColor =
                _managment.GetEmptyColorsForChannels().FirstOrDefault(x => x.Value).Key;
            if (firstFreeColor != null)
            {
                Model.ChannelColor = firstFreeColor;
            }
        }

        /// <summary>
        /// Rebuilds the spinners from the lists and selections stored in Model, either by
        /// ValidateModel before leaving for the relays page or by EditChannel.
        /// </summary>
        private void Restore()
        {
            NumberItems.ReplaceAll(Model.Channels);
            // Numbers are matched by value, for example a saved number 3 selects the spinner entry
            // holding 3; with no match the spinner keeps no selection.
            var channel = NumberItems.Items.FirstOrDefault(x => x.Value == Model.SelectedChannelNumber);
            if (channel != null)
            {
                NumberItems.SelectedItem = channel;
            }

            ModuleItems.ReplaceAll(Model.Modules.OrderByDescending(x => x.HaveEmptyParam)
                .ThenBy(x => Helpers.PadNumbers(x.Name)).ToList());

            // The module is matched by Id rather than by reference, since the stored
            // SpinnerDeviceConfig is a separate object from the spinner's items.
            var module = ModuleItems.Items.FirstOrDefault(x => x.Value?.Id == Model.SelectedModule?.Id);
            if (module != null)
            {
                // Going through the SelectedModule setter also rebuilds the registers and
                // reselects Model.SelectedRegister; if the saved module is gone, neither happens.
                SelectedModule = module;
                ModuleItems.SelectedItem = module;
            }
        }

        private void EditChannel()
        {
            // This model is built from the channel Id rather than from InitAddChannel, which is
            // how SaveCommand later takes the edit path.
            Model = new ChannelEditModel(_channel.Id);
            Model.Id = _channel.Id;
            Model.Name.Value = _channel.Name;
            Model.SelectedChannelNumber = _channel.Number;
            Model.ChannelColor = _channel.Color;
            // The channel's own device is always marked as having a free parameter, so it sorts
            // among the usable modules even when the channel holds its last parameter.
            Model.SelectedModule = new SpinnerDeviceConfig(_channel.DeviceConfig.Id, _channel.DeviceConfig.Name, true);
            Model.SelectedRegister = new RegisterModel(_channel.Register.Code,
                LocalizeWorker.GetLocale(_channel.Register.Name));
            Model.IsRecord = _channel.IsRecord;
            Model.AlarmMaxValue.Value = _channel.Settings.AlarmMaxValue;
            Model.AlarmMinValue.Value = _channel.Settings.AlarmMinValue;
            Model.WarningMaxValue.Value = _channel.Settings.WarningMaxValue;
            Model.WarningMinValue.Value = _channel.Settings.WarningMinValue;
            Model.AlarmMaxValue.IsEditable = _channel.Settings.AlarmMaxEnable;
            Model.AlarmMinValue.IsEditable = _channel.Settings.AlarmMinEnable;
            Model.WarningMaxValue.IsEditable = _channel.Settings.WarningMaxEnable;
            Model.WarningMinValue.IsEditable = _channel.Settings.WarningMinEnable;
            Model.MeasureType = _channel.MeasureType;

            var emptyNumbers = _managment.GetEmptyNumbers();
            var devices = _managment.GetDevices(DeviceFilter.Input);

            // The channel's own number is not among the free numbers, so it is added back and the
            // list sorted: free [2, 5] with own number 3 gives [2, 3, 5].
            if (!emptyNumbers.IsError)
            {
                Model.Channels = new List<int>(emptyNumbers.Data);
                Model.Channels.Add(Model.SelectedChannelNumber);
                Model.Channels = Model.Channels.OrderBy(x => x).ToList();
            }

            // These modules must be built after SelectedRegister and SelectedModule are set, since
            // CheckFormEmptyParam compares each device with them.
            if (!devices.IsError)
            {
                Model.Modules = new List<SpinnerDeviceConfig>();
                foreach (var module in devices.Data)
                {
                    Model.Modules.Add(new SpinnerDeviceConfig(module.Id, module.Name, CheckFormEmptyParam(module)));
                }
            }

            // Restore fills the spinners from these lists and selects the channel's number, module
            // and register.
            Restore();
        }

        private void UpdateNewRegister()
        {
            // Returns before any device is chosen, for example while the constructor's empty
            // SelectedModule is still in place.
            if (SelectedModule.Value == null)
            {
                return;
            }

            var regItems = new List<RegisterModel>();
            // Only parameters the device still has free are listed; a parameter in use by this
            // same channel is added back below.
            var registers = _managment.GetEmptyParametersByDevice(SelectedModule.Value.Id).ToArray();
            foreach (var modbusParameter in registers)
            {
                regItems.Add(new RegisterModel(modbusParameter.Code,
                    LocalizeWorker.GetLocale(modbusParameter.Name)));
            }

            if (Model.SelectedRegister != null)
            {
                // When editing, the channel's own register is occupied and so missing from the
                // free list; it is added back only while its original module is the selected one,
                // so it stays selectable.
                if (Model.SelectedModule?.Id == SelectedModule.Value.Id &&
                    registers.All(x => x.Code != Model.SelectedRegister.RegisterCode))
                {
                    regItems.Add(new RegisterModel(Model.SelectedRegister));
                }

                // The list is sorted by the PadNumbers key of the localized names, then the saved
                // register is selected; if it is not in the list (another module was chosen), the
                // first register is taken, or null if the device has none.
                RegisterItems.ReplaceAll(regItems.OrderBy(x => Helpers.PadNumbers(x.Name)).ToList());
                var selectedItem = RegisterItems.Items.FirstOrDefault(x => x.Value?.RegisterCode == Model.SelectedRegister.RegisterCode);
                RegisterItems.SelectedItem = selectedItem ?? RegisterItems.Items.FirstOrDefault();
            }
            else
            {
                // Without a saved register the list is replaced but no item is selected, so the
                // user must pick one before validation passes.
                RegisterItems.ReplaceAll(regItems.OrderBy(x => Helpers.PadNumbers(x.Name)).ToList());
            }
        }

        /// <summary>
        /// Gives the HaveEmptyParam flag that orders the module spinner: true if the device has any
        /// free parameter, or if it is the model's current module while a register is set.
        /// </summary>
        private bool CheckFormEmptyParam(DeviceConfig module)
        {
            if (module == null)
                return false;

            var registers = _managment.GetEmptyParametersByDevice(module.Id).ToArray();
            if (registers.Length != 0)
            {
                return true;
            }

            // At this point registers is empty, so the inner check comes down to whether module is
            // the model's selected module; this keeps an edited channel's device flagged even when
            // it has no other free parameter.
            if (Model.SelectedRegister != null)
            {
                if (Model.SelectedModule?.Id == module.Id &&
                    !registers.Any(x => x.Code == Model.SelectedRegister.RegisterCode))
                {
                    return true;
                }
            }
            return false;
        }

        private MvxRelayCommand _loadColorSetCommand;

        /// <summary>
        /// Открыть диалог для ввода цвета
        /// </summary>
        public IMvxCommand LoadColorsSet
        {
            get
            {
                return _loadColorSetCommand ?? (_loadColorSetCommand = new MvxRelayCommand(
                           () =>
                           {
                               // The dialog gets this view model and the current colour; the
                               // chosen colour comes back to Close as a string.
                               _navigationService.Navigate<ColorPickerDialogViewModel, ColorDialogModel>(
                                   new ColorDialogModel(this, Model.ChannelColor));
                           }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Returns the parameter's name dictionary, which LocalizeWorker.GetLocale turns into
        /// display text.
        /// </summary>
        private Dictionary<string, string> GetParameterName(int deviceId, string parameterCode)
        {
            var device = _managment.GetDevice(deviceId);
            if (!device.IsError)
            {
                // The template is found through the device's full template code; a failure there,
                // or a missing parameter code, falls through to the fallback.
                var template = _templateManagment.LoadTemplate(device.Data.TemplateCode.FullCode, false);
                if (!template.IsError)
                {
                    var parameter = template.Data.Parameters.FirstOrDefault(x => x.Code == parameterCode);
                    if (parameter != null)
                    {
                        return parameter.Name;
                    }
                }
            }
            // The fallback has one "ru-RU" entry holding the raw parameter code, so the relay row
            // shows the code itself instead of a name.
            return new Dictionary<string, string> { { "ru-RU", parameterCode } };
        }

        /// <summary>
        /// Выбрать цвет, модуль, регистр из диалога
        /// </summary>
        /// <param name="result">Итем из списка</param>
        public void Close(object result)
        {
            // Results are told apart by their runtime type: a module spinner object, a colour
            // string, or a question answer keyed by name.
            if (result is SpinnerObject<SpinnerDeviceConfig> module)
            {
                SelectedModule = module;
                // Called explicitly because the setter returns early when the same module is
                // chosen again, so the register list is still refreshed.
                UpdateNewRegister();
            }

            if (result is string color)
            {
                Model.ChannelColor = color;
            }

            // Answers from the delete question arrive as a key and a yes or no flag; only the
            // "delete_channel" key is handled.
            if (result is KeyValuePair<string, bool> pair)
            {
                if (pair.Key == "delete_channel")
                {
                    // A "no" answer leaves the page open with nothing changed.
                    if (!pair.Value)
                        return;

                    var answer = _managment.DeleteChannel(Model.Id);
                    if (!answer.IsError)
                    {
                        // After a delete the page closes with id 0, since the channel no longer
                        // exists.
                        CloseView(0);
                        return;
                    }

                    _navigationService.Navigate<MessageDialogViewModel,
                        MessageDialogModel>(
                        new MessageDialogModel(answer.ErrorCode));
                }
            }
        }
        /// <summary>
        /// Uses the short-circuit &amp;&amp;, so checking stops at the first limit that fails.
        /// </summary>
        private bool ValidateBoundaryValues()
        {
            return Model.AlarmMinValue.Validate() &&
                   Model.AlarmMaxValue.Validate() &&
                   Model.WarningMaxValue.Validate() &&
                   Model.WarningMinValue.Validate();
        }

        private bool ValidateModel()
        {
            // Uses the non-short-circuit &, so every one of the five checks runs even after one
            // fails, and the limits are only checked once all of these pass.
            if (!(Model.Name.Validate() & SelectedModule.Validate() & NumberItems.SelectedItem.Validate() &
                  RegisterItems.SelectedItem.Validate() & !String.IsNullOrEmpty(Model.ChannelColor)))
                return false;

            if (!ValidateBoundaryValues())
                return false;

            // On success the spinner contents and selections are written into Model; Restore
            // depends on this snapshot after the relays page, and SaveCommand reads
            // SelectedRegister, SelectedModule and SelectedChannelNumber from it.
            Model.Registers = RegisterItems.Items.Select(x => new RegisterModel(x.Value)).ToList();
            Model.SelectedRegister = RegisterItems.SelectedItem.Value;

            Model.Modules = ModuleItems.Items.Select(x => new SpinnerDeviceConfig(x.Value)).ToList();
            Model.SelectedModule = new SpinnerDeviceConfig(SelectedModule.Value.Id, SelectedModule.Value.Name,
                SelectedModule.Value.HaveEmptyParam);

            Model.Channels = NumberItems.Items.Select(x => x.Value).ToList();
            Model.SelectedChannelNumber = NumberItems.SelectedItem.Value;
            return true;
        }

        /// <summary>
        /// Clears the cached model first, so the next navigation to this page does not take the
        /// restore branch, then returns with the given channel id.
        /// </summary>
        private void CloseView(int id)
        {
            _singleModel.ClearChannelEditModel();
            _navigationService.BackFromChannel(id);
        }

        private MvxRelayCommand _openRelaysSettingCommand;

        /// <summary>
        /// Открыть страницу выбора реле для канала
        /// </summary>
        public IMvxCommand OpenRelaysSettingCommand
        {
            get
            {
                return _openRelaysSettingCommand ?? (_openRelaysSettingCommand = new MvxRelayCommand(
                           () =>
                           {
                               // ValidateModel must run first, because it writes the spinner state
                               // into Model before that model is cached.
                               if (ValidateModel())
                               {
                                   // The cached model is what Initialize's restore branch reads
                                   // when this page is shown again.
                                   _singleModel.PutChannelEditModel(Model);
                                   _navigationService.Navigate<RelaysSettingViewModel, int>(Model.Id);
                               }
                               else
                               {
                                   _navigationService.Navigate<MessageDialogViewModel,
                                       MessageDialogModel>(
                                       new MessageDialogModel("Не все поля корректны"));
                               }
                           }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _saveCommand;

        /// <summary>
        /// Сохранить данные и закрыть
        /// </summary>
        public IMvxCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new MvxRelayCommand(
                           () =>
                           {
                               // On invalid input a message dialog opens and the page stays open
                               // with its state unchanged.
                               if (!ValidateModel())
                               {
                                   _navigationService.Navigate<MessageDialogViewModel,
                                       MessageDialogModel>(
                                       new MessageDialogModel("Не все поля корректны"));
                                   return;
                               }

                               // A non-null InitModel means add mode: the form goes to AddChannel
                               // together with that init model; otherwise an edit form carrying
                               // Model.Id goes to EditChannel.
                               if (Model.InitModel != null)
                               {
                                   var form = new AddChannelForm(
                                       Model.Name.Value,
                                       Model.SelectedModule.Id,
                                       Model.SelectedChannelNumber,
                                       Model.SelectedRegister.RegisterCode,
                                       Model.IsRecord,
                                       Model.ChannelColor,
                                       Model.MeasureType ?? "",
                                       Model.AlarmMinValue.Value,
                                       Model.AlarmMaxValue.Value,
                                       Model.WarningMinValue.Value,
                                       Model.WarningMaxValue.Value,
                                       Model.AlarmMinValue.IsEditable,
                                       Model.AlarmMaxValue.IsEditable,
                                       Model.WarningMinValue.IsEditable,
                                       Model.WarningMaxValue.IsEditable
                                   );


                                   // The two forms differ only in the Id, which the edit form
                                   // carries first; empty units are sent as an empty string rather
                                   // than null.
                                   var answer = _managment.AddChannel(Model.InitModel, form);
                                   if (!answer.IsError)
                                   {
                                       // Clearing the flag stops ViewDestroy from calling
                                       // DeInitAddChannel on an init model that AddChannel has
                                       // already used.
                                       deleteAnyWay = false;
                                       CloseView(Model.Id);
                                   }
                                   else
                                   {
                                       _navigationService.Navigate<MessageDialogViewModel,
                                           MessageDialogModel>(
                                           new MessageDialogModel(answer.ErrorCode));
                                   }
                               }
                               else
                               {
                                   var form = new EditChannelForm(
                                       Model.Id,
                                       Model.Name.Value,
                                       Model.SelectedModule.Id,
                                       Model.SelectedChannelNumber,
                                       Model.SelectedRegister.RegisterCode,
                                       Model.IsRecord,
                                       Model.ChannelColor,
                                       Model.MeasureType ?? "",
                                       Model.AlarmMinValue.Value,
                                       Model.AlarmMaxValue.Value,
                                       Model.WarningMinValue.Value,
                                       Model.WarningMaxValue.Value,
                                       Model.AlarmMinValue.IsEditable,
                                       Model.AlarmMaxValue.IsEditable,
                                       Model.WarningMinValue.IsEditable,
                                       Model.WarningMaxValue.IsEditable
                                   );
                                   
                                   // On failure the error code is shown and the page stays open,
                                   // so the user can correct and save again.
                                   var answer = _managment.EditChannel(form);
                                   if (!answer.IsError)
                                   {
                                       // Same reset as in the add path, so ViewDestroy does not
                                       // act after a successful edit.
                                       deleteAnyWay = false;
                                       CloseView(Model.Id);
                                   }
                                   else
                                   {
                                       _navigationService.Navigate<MessageDialogViewModel,
                                           MessageDialogModel>(
                                           new MessageDialogModel(answer.ErrorCode));
                                   }
                               }
                           }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _cancelCommand;

        /// <summary>
        /// Закрыть страницу без сохранения
        /// </summary>
        public IMvxCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
                {
                    // A pending add is handed back before closing; in edit mode nothing is sent
                    // and the page simply closes.
                    if (Model.InitModel != null)
                    {
                        _managment.DeInitAddChannel(Model.InitModel);
                    }
                    CloseView(Model.Id);
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// True for an existing channel, false while a new one is being added; set by Prepare and
        /// Initialize.
        /// </summary>
        private bool _isEditPage = false;
        public bool IsEditPage
        {
            get => _isEditPage;
            set
            {
                if (_isEditPage == value)
                    return;
                _isEditPage = value;
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Reads the current user directly on every access.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanChannelManagment;

        private MvxRelayCommand _deleteCommand;

        /// <summary>
        /// Удалить канал
        /// </summary>
        public IMvxCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
                {
                    // A channel that was never saved has nothing to delete, so the pending add is
                    // handed back and the page closes with id 0 without asking.
                    if (Model.InitModel != null)
                    {
                        _managment.DeInitAddChannel(Model.InitModel);
                        CloseView(0);
                    }
                    else
                    {
                        // The answer arrives in Close under the "delete_channel" key, with this
                        // view model given as the receiver.
                        _navigationService.Navigate<QuestionDialogViewModel,
                            QuestionDialogModel>(
                            new QuestionDialogModel("delete_channel",
                                "Удалить канал?", this));
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        private MvxRelayCommand _backCommand;

        /// <summary>
        /// Вернуться
        /// </summary>
        public IMvxCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                {
                    // Same steps as CancelCommand: hand back a pending add, then close with the
                    // model's Id.
                    if (Model.InitModel != null)
                    {
                        _managment.DeInitAddChannel(Model.InitModel);
                    }
                    CloseView(Model.Id);
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Stays true until a save succeeds; ViewDestroy reads it to decide whether to hand back a
        /// pending add.
        /// </summary>
        private bool deleteAnyWay = true;

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // Runs after the base teardown; in edit mode InitModel is null, so nothing is sent.
            if (deleteAnyWay)
            {
                if (Model.InitModel != null)
                {
                    _managment.DeInitAddChannel(Model.InitModel);
                }
            }
        }
    }
}
