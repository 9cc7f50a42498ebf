/*
 * Edits a single relay rule attached to one channel, where a relay is a device output, a
 * comparison operator, a threshold source and value, and an inversion flag. MvvmCross calls
 * Prepare with the channel/relay id pair before Initialize. Initialize then loads the channel, the
 * output-capable devices and, for an existing relay, its stored settings into spinner models.
 * Spinner selections and the delete confirmation come back through Close, which rebuilds the
 * output list or recomputes the threshold. SaveCommand validates every spinner, then adds or edits
 * the relay through the relay facade and returns to the relay list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.RelayManagment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Models.Spinner;
using Registrator.UI.SingleModel;

namespace Registrator.UI.ViewModels
{
    public class RelayEditViewModel : MvxViewModel<ChannelRelayPair>, IToolbar, IDialogClose, IButtonCommands
    {
        /// <summary>
        /// Handles every page change, dialog and spinner popup; none of the commands here return to
        /// a previous page directly.
        /// </summary>
        private readonly ICustomNavigation _navigationService;

        private readonly IRelayManagmentFacade _relayManagment;
        private readonly IManagmentFacade _managment;
        private ITemplateManagmentFacade _templateManagment;
        private readonly IUserManager _userManager;

        /// <summary>
        /// A relay id of zero means a new relay is being created; any other value selects the edit
        /// path in Initialize, SaveCommand and DeleteCommand.
        /// </summary>
        private int _relayId;
        private int _channelId;
        private Relay _relay;
        /// <summary>
        /// Stays null when the channel lookup fails, and SetRangeValue then shows zero for any
        /// source that is not static.
        /// </summary>
        private Channel _channel;

        private SpinnerModel<SpinnerDeviceConfig> _deviceItems;
        public SpinnerModel<SpinnerDeviceConfig> DeviceItems
        {
            get { return _deviceItems; }
            set
            {
                if (Equals(_deviceItems, value))
                    return;
                _deviceItems = value;
                // Each spinner setter also raises a change for SaveCommand, so bindings on the
                // command are refreshed when a list object is replaced.
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => DeviceItems);
            }
        }

        private SpinnerModel<SpinnerRelayOutput> _relayOutputItems;
        public SpinnerModel<SpinnerRelayOutput> RelayOutputItems
        {
            get { return _relayOutputItems; }
            set
            {
                if (Equals(_relayOutputItems, value))
                    return;
                _relayOutputItems = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => RelayOutputItems);
            }
        }

        private SpinnerModel<Compare> _operatorItems;
        public SpinnerModel<Compare> OperatorItems
        {
            get { return _operatorItems; }
            set
            {
                if (Equals(_operatorItems, value))
                    return;
                _operatorItems = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => OperatorItems);
            }
        }


        private SpinnerModel<RangeSource> _rangeSourceItems;
        public SpinnerModel<RangeSource> RangeSourceItems
        {
            get { return _rangeSourceItems; }
            set
            {
                if (Equals(_rangeSourceItems, value))
                    return;
                _rangeSourceItems = value;
                // RangeValue is notified here because its getter reads the selected source from
                // this model.
                RaisePropertyChanged(() => RangeValue);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => RangeSourceItems);
            }
        }

        private double _staticRangeValue;
        /// <summary>
        /// Two backing fields keep a typed static threshold separate from a value copied from
        /// channel settings. For example, with a typed 5 and the source switched to AlarmMax on a
        /// channel whose AlarmMaxValue is 80, the getter shows 80 from _rangeValue; switching back
        /// to StaticValue shows 5 again.
        /// </summary>
        private double _rangeValue;
        public double RangeValue
        {
            get
            {
                // Throws if no range source is selected, so SelectedItem must be set before the
                // view reads RangeValue.
                if (RangeSourceItems.SelectedItem.Value != RangeSource.StaticValue)
                    return _rangeValue;
                return _staticRangeValue;
            }
            set
            {
                // The equality check compares against the field that belongs to the current source.
                if (RangeValue == value)
                    return;

                // Writes go to the field that matches the current source, so values copied from
                // channel settings never overwrite the typed static value.
                if (RangeSourceItems.SelectedItem.Value == RangeSource.StaticValue)
                    _staticRangeValue = value;
                else
                {
                    _rangeValue = value;   
                    RaisePropertyChanged(() => RangeValue);
                }
                RaisePropertyChanged(() => RangeValue);
            }
        }

        /// <summary>
        /// Bound as the enabled state of the threshold input; only a static source lets the user
        /// type a value.
        /// </summary>
        private bool _rangeValueEnable;
        public bool RangeValueEnable
        {
            get { return _rangeValueEnable; }
            set
            {
                if (_rangeValueEnable == value)
                    return;
                _rangeValueEnable = value;
                RaisePropertyChanged(() => RangeValueEnable);
            }
        }

        private bool _inversion;
        public bool Inversion
        {
            get { return _inversion; }
            set
            {
                if (_inversion == value)
                    return;
                _inversion = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Inversion);
            }
        }

        private string _channelValue;
        public string ChannelValue
        {
            get { return _channelValue; }
            set
            {
                // Ordinal comparison avoids culture rules, so only an exact text change raises a
                // notification.
                if (string.Equals(_channelValue, value, StringComparison.Ordinal))
                    return;
                _channelValue = value;
                RaisePropertyChanged(() => ChannelValue);
            }
        }



        public RelayEditViewModel(ICustomNavigation navigationService, IRelayManagmentFacade relayManagment,
            IManagmentFacade managment, ITemplateManagmentFacade templateManagment, ISingleModel singleModel, IUserManager userManager)
        {
            _navigationService = navigationService;
            _relayManagment = relayManagment;
            _managment = managment;
            _templateManagment = templateManagment;
            _userManager = userManager;
            
            // Only the device and range-source spinners receive this view model as their second
            // argument, and Close has branches for exactly those two selection types.
            DeviceItems = new SpinnerModel<SpinnerDeviceConfig>(_navigationService,this, "Модуль");
            RelayOutputItems = new SpinnerModel<SpinnerRelayOutput>(_navigationService, null, "Выход");

            OperatorItems = new SpinnerModel<Compare>(_navigationService, null, "Оператор");
            // Operator and range-source lists hold every value of their enums and are fixed for
            // the page's lifetime; device and output lists are filled later.
            OperatorItems.AddRange(Enum.GetValues(typeof(Compare)).Cast<Compare>().ToList());

            RangeSourceItems = new SpinnerModel<RangeSource>(_navigationService, this, "Значение порога");
            RangeSourceItems.AddRange(Enum.GetValues(typeof(RangeSource)).Cast<RangeSource>().ToList());

        }

        public override void Prepare(ChannelRelayPair parameter)
        {
            // Only the ids are stored here; all loading happens in Initialize.
            _relayId = parameter.RelayId;
            _channelId = parameter.ChannelId;
        }

        public override async Task Initialize()
        {
            // The placeholder stays visible if the channel cannot be loaded.
            ChannelValue = "Ошибка";
            var channelResult = _managment.GetChannel(_channelId);
            if (!channelResult.IsError)
            {
                _channel = channelResult.Data;
                ChannelValue = _channel.Value;
            }

            // Only devices matching DeviceFilter.Output are offered; a failed lookup leaves the
            // device list empty.
            var devicesResult = _managment.GetDevices(DeviceFilter.Output);
            if (!devicesResult.IsError)
            {
                var items = new List<SpinnerDeviceConfig>();
                foreach (var d in devicesResult.Data)
                {
                    items.Add(new SpinnerDeviceConfig(d.Id,d.Name,true));
                    // The list is ordered by the PadNumbers form of each device name.
                    DeviceItems.ReplaceAll(items.OrderBy(x => x.Name.PadNumbers()).ToList());
                }
            }
            
            if (_relayId != 0)
            {
                IsEditPage = true;
                var relayResult = _relayManagment.GetRelayById(_relayId);
                if (!relayResult.IsError)
                {
                    _relay = relayResult.Data;
                    // Selects the device the relay was saved with, or null if that device is no
                    // longer among the output devices.
                    DeviceItems.SelectedItem = DeviceItems.Items.FirstOrDefault(x => x.Value.Id == _relay.DeviceId);
                    // The stored output is preselected before UpdateRelayOutput runs, and that
                    // method then looks for the same parameter code in the rebuilt list.
                    if(DeviceItems.SelectedItem.Validate())
                        RelayOutputItems.SelectedItem =
                            new SpinnerObject<SpinnerRelayOutput>(new SpinnerRelayOutput(GetParameterName(DeviceItems.SelectedItem.Value.Id,
                                _relay.ParameterCode), _relay.ParameterCode));
                    if (DeviceItems.SelectedItem != null)
                        UpdateRelayOutput();
                    OperatorItems.SelectedItem = OperatorItems.Items.FirstOrDefault(x => x.Value == _relay.Expression.Operator);
                    RangeSourceItems.SelectedItem = RangeSourceItems.Items.FirstOrDefault(x => x.Value == _relay.Expression.RangeSource);
                    // SetRangeValue runs before _staticRangeValue is loaded, so for a derived
                    // source the shown value comes from the channel, while the saved static value
                    // is still restored below.
                    SetRangeValue(RangeSourceItems.SelectedItem.Value);
                    // Set through the field rather than RangeValue, so the setter's choice of
                    // backing field by source does not apply.
                    _staticRangeValue = _relay.Expression.RangeValue;
                    Inversion = _relay.Expression.Inverse;
                }
            }
            else
            {
                IsEditPage = false;
                // For a new relay the output list is still empty at this point; UpdateRelayOutput
                // below fills it and chooses the first entry when a device is selected.
                RelayOutputItems.SelectedItem = RelayOutputItems.Items.FirstOrDefault();
                if(DeviceItems.Items.Any())
                    UpdateRelayOutput();
                OperatorItems.SelectedItem = OperatorItems.Items.FirstOrDefault();
                RangeSourceItems.SelectedItem = RangeSourceItems.Items.FirstOrDefault();
                // The first range source is selected, and its threshold is derived from the
                // channel or left editable.
                SetRangeValue(RangeSourceItems.SelectedItem.Value);
            }
        }



        private void UpdateRelayOutput()
        {
            // Builds the output list from the selected device's parameters returned by
            // GetEmptyParametersByDevice, each mapped to its name and code.
            var items = _managment.GetEmptyParametersByDevice(DeviceItems.SelectedItem.Value.Id).ToList()
                .Select(x => new SpinnerRelayOutput(x.Name,x.Code)).ToList();
            // The relay's own parameter code is appended so the output it already uses appears
            // among the choices when editing.
            if (_relay != null && _relay.ParameterCode != string.Empty)
                items.Add(new SpinnerRelayOutput(
                    GetParameterName(DeviceItems.SelectedItem.Value.Id, _relay.ParameterCode), _relay.ParameterCode));
            RelayOutputItems.ReplaceAll(items.OrderBy(x => x.ParameterCode.PadNumbers()).ToList());
            // Reselects the relay's code if it is present; otherwise the first entry is selected,
            // or null when the list is empty.
            var item = RelayOutputItems.Items.ToList().FirstOrDefault(x => x.Value.ParameterCode == _relay?.ParameterCode);
            RelayOutputItems.SelectedItem = item ?? RelayOutputItems.Items.FirstOrDefault();
        }
        
        private void SetRangeValue(RangeSource value)
        {
            // A static source enables the input and only re-notifies, so the value the user typed
            // earlier is shown again.
            if (value == RangeSource.StaticValue)
            {
                RangeValueEnable = true;
                RaisePropertyChanged(() => RangeValue);
                return;
            }

            RangeValueEnable = false;
            if (_channel == null)
            {
                // With no channel loaded, a derived threshold cannot be read, so zero is shown.
                RangeValue = 0;
                return;
            }
            // Each derived source copies one limit from the channel settings into _rangeValue
            // through the RangeValue setter.
            switch (value)
            {
                case RangeSource.AlarmMax:
                    RangeValue = _channel.Settings.AlarmMaxValue;
                    break;
                case RangeSource.AlarmMin:
                    RangeValue = _channel.Settings.AlarmMinValue;
                    break;
                case RangeSource.WarningMax:
                    RangeValue = _channel.Settings.WarningMaxValue;
                    break;
                case RangeSource.WarningMin:
                    RangeValue = _channel.Settings.WarningMinValue;
                    break;
            }
        }

        /// <summary>
        /// Returns a name dictionary keyed by locale, taken from the device template's parameter
        /// with the matching code.
        /// </summary>
        private Dictionary<string, string> GetParameterName(int deviceId,string parameterCode)
        {
            var deviceResult = _managment.GetDevice(deviceId);
            if (!deviceResult.IsError)
            {
                var templateResult = _templateManagment.LoadTemplate(deviceResult.Data.TemplateCode.FullCode, false);
                if (!templateResult.IsError)
                {
                    var parameter = templateResult.Data.Parameters.FirstOrDefault(x => x.Code == parameterCode);
                    if (parameter != null)
                        return parameter.Name;
                }
            }
            // Any failed lookup falls back to a single ru-RU entry holding the raw code, so
            // callers always receive a non-empty name.
            return new Dictionary<string, string>(){{"ru-RU", parameterCode}};
        }

        private MvxRelayCommand _saveCommand;
        public IMvxCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
            {
                // The non-short-circuit & operator runs all four Validate calls even after one
                // fails, and a single message dialog covers every failure.
                if (!(DeviceItems.SelectedItem.Validate() & RangeSourceItems.SelectedItem.Validate() &
                    OperatorItems.SelectedItem.Validate() & RelayOutputItems.SelectedItem.Validate()))
                {
                    _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                        new MessageDialogModel("Не все поля корректны"));
                    return;
                }
                if (_relayId == 0)
                {
                    // The expression always carries _staticRangeValue, never the value derived
                    // from channel settings.
                    var addForm = new AddRelayForm()
                    {
                        DeviceId = DeviceItems.SelectedItem.Value.Id,
                        ChannelId = _channelId,
                        Expression = new Expression(OperatorItems.SelectedItem.Value,
                            RangeSourceItems.SelectedItem.Value, _staticRangeValue, Inversion),
                        ParameterCode = RelayOutputItems.SelectedItem.Value.ParameterCode
                    };
                    // On success the page returns to the relay list; on failure the error code is
                    // passed through LocalizeWorker before it is shown.
                    var result = _relayManagment.AddRelay(addForm);
                    if (!result.IsError)
                    {
                        _navigationService.Navigate<RelaysSettingViewModel>();
                    }
                    else
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(LocalizeWorker.GetLocale(result.ErrorCode)));
                    }
                }
                else
                {
                    // Edit sends the same fields as add, with the relay id given to the form
                    // constructor.
                    var editForm = new EditRelayForm(_relayId)
                    {
                        ChannelId = _channelId,
                        DeviceId = DeviceItems.SelectedItem.Value.Id,
                        Expression = new Expression(OperatorItems.SelectedItem.Value,
                            RangeSourceItems.SelectedItem.Value, _staticRangeValue, Inversion),
                        ParameterCode = RelayOutputItems.SelectedItem.Value.ParameterCode
                    };
                    var result = _relayManagment.EditRelay(editForm);
                    if (!result.IsError)
                    {
                        _navigationService.Navigate<RelaysSettingViewModel>();
                    }
                    else
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                            new MessageDialogModel(result.ErrorCode));
                    }

                }
            }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _deleteCommand;
        public IMvxCommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
            {
                // Deleting a relay that was never saved simply leaves the page.
                if (_relayId == 0)
                {
                    _navigationService.Navigate<RelaysSettingViewModel>();
                    
                }
                else
                {
                    // The question dialog receives this view model, and its answer comes back to
                    // Close as a pair keyed "delete_relay".
                    _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("delete_relay","Удалить реле?",this));
                }
                
            }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _cancelCommand;
        public IMvxCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
            {
                _navigationService.Navigate<RelaysSettingViewModel>();
            }, TimeSpan.FromSeconds(1)));

        private bool _isEditPage;
        public bool IsEditPage
        {
            get { return _isEditPage; }
            set
            {
                if (_isEditPage == value)
                    return;
                _isEditPage = value;
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Read from the current user on each access, with no change notification.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanChannelManagment;

        /// <summary>
        /// Dispatches on the runtime type of the dialog result, so several unrelated popups can
        /// share one callback.
        /// </summary>
        public void Close(object result)
        {
            if (result is SpinnerObject<SpinnerDeviceConfig>)
            {
                // A new device selection rebuilds the output list, since outputs belong to a
                // device.
                UpdateRelayOutput();
            }
            if (result is SpinnerObject<RangeSource>)
            {
                // A new range source recomputes the threshold and the input's enabled state.
                SetRangeValue(RangeSourceItems.SelectedItem.Value);
            }
            if (result is KeyValuePair<string, bool>)
            {
                var res = (KeyValuePair<string, bool>)result;
                if (res.Key == "delete_relay")
                {
                    // A negative answer leaves the relay unchanged and keeps the page open.
                    if (!res.Value)
                        return;
                // After a successful delete the page returns to the relay list; otherwise the
                // error code is shown in a message dialog.
                var delResult = _relayManagment.DeleteRelay(_relayId);
                if (!delResult.IsError)
                {
                        _navigationService.Navigate<RelaysSettingViewModel>();
                }
                else
                {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(
                    new MessageDialogModel(delResult.ErrorCode));
                }
                }
            }
            
        }

        private MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand =>
            _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
            {
                _navigationService.Navigate<RelaysSettingViewModel>();
            }, TimeSpan.FromSeconds(1)));
    }
}
