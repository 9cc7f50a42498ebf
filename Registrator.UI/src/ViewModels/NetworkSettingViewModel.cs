/*
 * Shows the device's network settings from INetworkService and applies edits either as DHCP or as
 * fixed addresses. Values are loaded when the view appears, reloaded on Cancel, and overwritten
 * whenever the service raises SettingsChanged. The handler is kept to one subscription while
 * visible and removed when the view disappears. Save picks DHCP or manual from IsDhcp. Either path
 * opens a progress dialog on a shared model that only the SettingsChanged handler closes, so the
 * dialog stays open until the service reports back.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Services;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    public class NetworkSettingViewModel : MvxViewModel, IToolbar
    {
        private readonly ICustomNavigation _navigationService;
        private readonly INetworkService _mockNetworkService;
        private bool _isDHCP;
        private ValidationObject<string> _ipAddress;
        private ValidationObject<string> _dns;
        private string _macAddress;
        private ValidationObject<string> _mask;
        private ValidationObject<string> _gateWay;
        /// <summary>
        /// One model is reused for every save; the same instance is passed to the dialog and later
        /// closed by the change handler.
        /// </summary>
        private DialogProgressModel _dialogProgressModel;
        private MvxRelayCommand _saveCommand;
        private MvxRelayCommand _cancelCommand;
        private MvxRelayCommand _backCommand;


        public bool IsDhcp
        {
            get => _isDHCP;
            set
            {
                if (_isDHCP == value)
                {
                    return;
                }

                _isDHCP = value;
                // Also raises a change for SaveCommand, whose action branches on IsDhcp.
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => IsDhcp);
                RaisePropertyChanged(() => IsDhcp);
            }
        }

        // данные недоступны для редактирования
        public bool IsEditableNetwork => false;



        public ValidationObject<string> IpAddress
        {
            get { return _ipAddress; }
            set
            {
                if (Equals(_ipAddress, value))
                {
                    return;
                }

                // Notifications fire only when the whole ValidationObject is replaced; GetParams
                // and the change handler set .Value instead.
                _ipAddress = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => IpAddress);
            }
        }

        public ValidationObject<string> DNS
        {
            get { return _dns; }
            set
            {
                if (Equals(_dns, value))
                {
                    return;
                }

                _dns = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => DNS);
            }
        }

        public string MacAddress
        {
            get => _macAddress;
            set
            {
                // Ordinal comparison; the MAC is display-only, has no validation and is never sent
                // by Set.
                if (string.Equals(_macAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _macAddress = value;
                RaisePropertyChanged(() => MacAddress);
            }
        }

        public ValidationObject<string> Mask
        {
            get { return _mask; }
            set
            {
                if (Equals(_mask, value))
                {
                    return;
                }

                _mask = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => Mask);
            }
        }

        public ValidationObject<string> GateWay
        {
            get { return _gateWay; }
            set
            {
                if (Equals(_gateWay, value))
                {
                    return;
                }

                _gateWay = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => GateWay);
            }
        }


        public NetworkSettingViewModel(ICustomNavigation customNavigation, INetworkService mockNetworkService)
        {
            _navigationService = customNavigation;
            _mockNetworkService = mockNetworkService;
            IpAddress = new ValidationObject<string>(true);
            DNS = new ValidationObject<string>(true);
            Mask = new ValidationObject<string>(true);
            // Mask gets no rule, so it is never rejected before being sent in SetManual.
            GateWay = new ValidationObject<string>(true);
            IpAddress.Validations.Add(new IpAddressRule());
            DNS.Validations.Add(new IpAddressRule());
            GateWay.Validations.Add(new IpAddressRule());
            // The handler is attached here, removed in ViewDisappeared and attached again in
            // ViewAppeared.
            _mockNetworkService.SettingsChanged += MockNetworkServiceOnSettingsChanged;
            _dialogProgressModel = new DialogProgressModel(false, "Ждите");
        }

        /// <summary>
        /// Intentionally empty; the values are loaded in ViewAppeared so they are fresh on every
        /// appearance.
        /// </summary>
        public override async Task Initialize()
        {

        }

        // получить параметры
        private void GetParams()
        {
            // Copies the service's current NetInfo into the fields, including the MAC, which the
            // change handler does not refresh.
            IsDhcp = _mockNetworkService.NetInfo.DhcpEnabled;
            IpAddress.Value = _mockNetworkService.NetInfo.Ip;
            DNS.Value = _mockNetworkService.NetInfo.DNS;
            MacAddress = _mockNetworkService.NetInfo.MAC;
            Mask.Value = _mockNetworkService.NetInfo.Mask;
            GateWay.Value = _mockNetworkService.NetInfo.Gateway;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Removing before adding keeps exactly one subscription: the constructor already
            // attached the handler, and without the removal the first appearance would make it run
            // twice per event.
            _mockNetworkService.SettingsChanged -= MockNetworkServiceOnSettingsChanged;
            _mockNetworkService.SettingsChanged += MockNetworkServiceOnSettingsChanged;
            GetParams();
        }

        // установить автоматические параметры
        public void SetDHCP()
        {
            // Marks the fields valid without running any rule, so errors from earlier manual input
            // are no longer flagged once the service is to supply addresses.
            IpAddress.IsValid = true;
            DNS.IsValid = true;
            Mask.IsValid = true;
            GateWay.IsValid = true;
            _mockNetworkService.Dhcp(true);
            // The progress dialog stays until SettingsChanged fires and the handler calls Close.
            _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(_dialogProgressModel);
        }

        // установить ручные параметры
        public void SetManual()
        {
            // && stops at the first failing field, so later fields are not validated in that pass.
            if (IpAddress.Validate() && DNS.Validate() && GateWay.Validate())
            {
                // DHCP is switched off before the fixed addresses are sent.
                _mockNetworkService.Dhcp(false);
                _mockNetworkService.Set(IpAddress.Value, GateWay.Value, Mask.Value, DNS.Value);
                _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(_dialogProgressModel);
            }
            else
            {
                // Nothing is sent to the service when validation fails; only the message dialog is
                // shown.
                _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Введены недопустимые параметры"));
            }
        }

        public IMvxCommand SaveCommand => _saveCommand ?? (_saveCommand
                                           = new MvxRelayCommand(() =>
                                           {
                                               if (IsDhcp)
                                               {
                                                   SetDHCP();
                                               }
                                               else
                                               {
                                                   SetManual();
                                               }
                                           }, TimeSpan.FromSeconds(1)));

        private void MockNetworkServiceOnSettingsChanged(object sender, NetInfo e)
        {
            // Closes the progress dialog first, then takes the values the service now reports,
            // replacing any unsaved edits.
            _dialogProgressModel.Close();
            IsDhcp = e.DhcpEnabled;
            IpAddress.Value = e.Ip;
            DNS.Value = e.DNS;
            Mask.Value = e.Mask;
            GateWay.Value = e.Gateway;
        }

        public IMvxCommand CancelCommand => _cancelCommand ?? (_cancelCommand
                                             = new MvxRelayCommand(GetParams, TimeSpan.FromSeconds(1)));

        public override void ViewDisappeared()
        {
            // Unsubscribing here means a hidden view is not updated; ViewAppeared subscribes
            // again.
            _mockNetworkService.SettingsChanged -= MockNetworkServiceOnSettingsChanged;
            base.ViewDisappeared();
        }


        public IMvxCommand BackCommand => _backCommand ?? (_backCommand
        = new MvxRelayCommand(() =>
        {
            _navigationService.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));
    }
}
