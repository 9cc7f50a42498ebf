/*
 * Backing model for the module settings dialog: the protocol choice, the serial and TCP connection
 * fields, and their validation. Choosing a protocol through SelectedProtocol runs ChangeDialog,
 * which sets RtuDialog and TcpDialog so that only the matching group of fields is marked active.
 * The numeric and address fields are ValidationObject wrappers, each given one rule in the
 * constructors. ValidateForm and ValidateFormFromDialog check only the fields that belong to the
 * selected protocol. The copy constructor builds new collections and validation objects and
 * reselects the chosen items by value, so editing the copy leaves the source's wrappers and
 * collections untouched.
 */
using MvvmCross.ViewModels;
using Registrator.Core.Models;
using Registrator.UI.Validation.Rules;
using System.Collections.ObjectModel;
using System.Linq;

namespace Registrator.UI.Models.Dialog
{
    public class ModuleDialogModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// The copy constructor shares this same instance with the source.
        /// </summary>
        public IDialogClose DialogClose;

        /// <summary>
        /// Only the collection created by the default constructor has the handler that keeps
        /// ProtocolIsEnable in step with its count.
        /// </summary>
        private ObservableCollection<Spinner.SpinnerProtocol> _protocolItems;
        public ObservableCollection<Spinner.SpinnerProtocol> ProtocolItems
        {
            get => _protocolItems;
            set
            {
                if (Equals(_protocolItems, value))
                    return;
                _protocolItems = value;
                RaisePropertyChanged(() => ProtocolItems);
            }
        }

        private Spinner.SpinnerProtocol _selectedProtocol;
        /// <summary>
        /// Only a changed value reaches ChangeDialog, so assigning the same protocol again leaves
        /// RtuDialog and TcpDialog as they are.
        /// </summary>
        public Spinner.SpinnerProtocol SelectedProtocol
        {
            get => _selectedProtocol;
            set
            {
                if (Equals(_selectedProtocol, value))
                    return;
                _selectedProtocol = value;
                RaisePropertyChanged(() => SelectedProtocol);
                ChangeDialog();
            }
        }

        /// <summary>
        /// Gate for ValidateForm: while this is false, ValidateForm reports failure without running
        /// any rule. The default constructor starts it at false.
        /// </summary>
        private bool _isSaveModel;
        public bool IsSaveModel
        {
            get => _isSaveModel;
            set
            {
                if (_isSaveModel == value)
                    return;
                _isSaveModel = value;
                RaisePropertyChanged(() => IsSaveModel);
            }
        }

        /// <summary>
        /// True when ProtocolItems holds more than one entry, false for zero or one; otherwise it
        /// is copied from a source model.
        /// </summary>
        private bool _protocolIsEnable;
        public bool ProtocolIsEnable
        {
            get => _protocolIsEnable;
            set
            {
                if (_protocolIsEnable == value)
                    return;
                _protocolIsEnable = value;
                RaisePropertyChanged(() => ProtocolIsEnable);
            }
        }

        /// <summary>
        /// Checked by TimeOutRule; the default constructor starts it at 100.
        /// </summary>
        private ValidationObject<uint> _timeOut;
        public ValidationObject<uint> TimeOut
        {
            get => _timeOut;
            set
            {
                if (Equals(_timeOut, value))
                    return;
                _timeOut = value;
                RaisePropertyChanged(() => TimeOut);
            }
        }

        /// <summary>
        /// Checked by AddressModuleModbusRtuRule and validated for every protocol, ModbusTCP
        /// included.
        /// </summary>
        private ValidationObject<uint> _address;
        public ValidationObject<uint> Address
        {
            get => _address;
            set
            {
                if (Equals(_address, value))
                    return;
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        /// <summary>
        /// Set by ChangeDialog: true for ModbusRTU and false for ModbusTCP.
        /// </summary>
        private bool _rtuDialog;
        public bool RtuDialog
        {
            get => _rtuDialog;
            set
            {
                if (_rtuDialog == value)
                    return;
                _rtuDialog = value;
                RaisePropertyChanged(() => RtuDialog);
            }
        }

        private ObservableCollection<Spinner.SpinnerSerialSetup> _serialSetupItems;
        public ObservableCollection<Spinner.SpinnerSerialSetup> SerialSetupItems
        {
            get => _serialSetupItems;
            set
            {
                if (Equals(_serialSetupItems, value))
                    return;
                _serialSetupItems = value;
                RaisePropertyChanged(() => SerialSetupItems);
            }
        }

        /// <summary>
        /// The copy constructor reselects this by matching its SerialSetup value in the new list.
        /// </summary>
        private Spinner.SpinnerSerialSetup _selectedSerialSetup;
        public Spinner.SpinnerSerialSetup SelectedSerialSetup
        {
            get => _selectedSerialSetup;
            set
            {
                if (Equals(_selectedSerialSetup, value))
                    return;
                _selectedSerialSetup = value;
                RaisePropertyChanged(() => SelectedSerialSetup);
            }
        }

        private ObservableCollection<Spinner.SpinnerDataRate> _dataRateItems;
        public ObservableCollection<Spinner.SpinnerDataRate> DataRateItems
        {
            get => _dataRateItems;
            set
            {
                if (Equals(_dataRateItems, value))
                    return;
                _dataRateItems = value;
                RaisePropertyChanged(() => DataRateItems);
            }
        }

        /// <summary>
        /// The copy constructor reselects this by matching its DataRateEnum value in the new list.
        /// </summary>
        private Spinner.SpinnerDataRate _selectedDataRate;
        public Spinner.SpinnerDataRate SelectedDataRate
        {
            get => _selectedDataRate;
            set
            {
                if (Equals(_selectedDataRate, value))
                    return;
                _selectedDataRate = value;
                RaisePropertyChanged(() => SelectedDataRate);
            }
        }

        /// <summary>
        /// Set by ChangeDialog: true for ModbusTCP and false for ModbusRTU.
        /// </summary>
        private bool _tcpDialog;
        public bool TcpDialog
        {
            get => _tcpDialog;
            set
            {
                if (_tcpDialog == value)
                    return;
                _tcpDialog = value;
                RaisePropertyChanged(() => TcpDialog);
            }
        }

        private ValidationObject<string> _networkAddress;
        /// <summary>
        /// Checked by IpAddressRule; validated only when ModbusTCP is selected.
        /// </summary>
        public ValidationObject<string> NetworkAddress
        {
            get => _networkAddress;
            set
            {
                if (Equals(_networkAddress, value))
                    return;
                _networkAddress = value;
                RaisePropertyChanged(() => NetworkAddress);
            }
        }

        private bool _isUser;
        public bool IsUser
        {
            get => _isUser;
            set
            {
                if (_isUser == value)
                    return;
                _isUser = value;
                RaisePropertyChanged(() => IsUser);
            }
        }

        private ValidationObject<uint> _port;
        /// <summary>
        /// Checked by PortRule; validated only for ModbusTCP.
        /// </summary>
        public ValidationObject<uint> Port
        {
            get => _port;
            set
            {
                if (Equals(_port, value))
                    return;
                _port = value;
                RaisePropertyChanged(() => Port);
            }
        }

        public ModuleDialogModel()
        {
            IsSaveModel = false;
            if (ProtocolItems == null)
                ProtocolItems = new ObservableCollection<Spinner.SpinnerProtocol>();
            // Recomputes ProtocolIsEnable on every change to the collection; adding the first
            // protocol leaves it false, and adding the second makes it true.
            ProtocolItems.CollectionChanged += (b, e) =>
            {
                ProtocolIsEnable = ProtocolItems.Count > 1;
            };
            TimeOut = new ValidationObject<uint>(true);
            TimeOut.Validations.Add(new TimeOutRule());
            TimeOut.Value = 100;

            Address = new ValidationObject<uint>(true);
            Address.Validations.Add(new AddressModuleModbusRtuRule());
            // A zero Address is raised to 1, so a new module starts at address 1.
            if (Address.Value == 0)
                Address.Value = 1;

            NetworkAddress = new ValidationObject<string>(true);
            NetworkAddress.Validations.Add(new IpAddressRule());

            // 502 is the standard Modbus TCP port.
            Port = new ValidationObject<uint>(true) { Value = 502 };
            Port.Validations.Add(new PortRule());
        }

        /// <summary>
        /// Builds a copy for editing: new collections holding the same items, and new validation
        /// objects with the same rules and values. No count handler is attached, so
        /// ProtocolIsEnable keeps the copied value.
        /// </summary>
        public ModuleDialogModel(ModuleDialogModel model)
        {
            DialogClose = model.DialogClose;
            ProtocolItems = new ObservableCollection<Spinner.SpinnerProtocol>(model.ProtocolItems);
            TimeOut = new ValidationObject<uint>(true);
            TimeOut.Validations.Add(new TimeOutRule());
            TimeOut.Value = model.TimeOut.Value;

            // Matched by Protocol value within the new list. If nothing matches, Find gives null;
            // the setter then returns early, because the field is already null, and ChangeDialog
            // does not run.
            if(model.SelectedProtocol != null)
                SelectedProtocol = ProtocolItems.ToList().Find(x => x.Protocol == model.SelectedProtocol.Protocol);

            // These flags are copied after SelectedProtocol is set, so they overwrite whatever
            // ChangeDialog set and the copy matches the source's state.
            ProtocolIsEnable = model.ProtocolIsEnable;
            RtuDialog = model.RtuDialog;

            Address = new ValidationObject<uint>(true);
            Address.Validations.Add(new AddressModuleModbusRtuRule());
            Address.Value = model.Address.Value;
            SerialSetupItems = new ObservableCollection<Spinner.SpinnerSerialSetup>(model.SerialSetupItems);
            // Serial setup and data rate are reselected by value in the same way; when nothing
            // matches, the selection stays null.
            if (model.SelectedSerialSetup != null)
                SelectedSerialSetup = SerialSetupItems.ToList().Find(x => x.SerialSetup == model.SelectedSerialSetup.SerialSetup);

            DataRateItems = new ObservableCollection<Spinner.SpinnerDataRate>(model.DataRateItems);
            if (model.SelectedDataRate != null)
                SelectedDataRate = DataRateItems.ToList().Find(x => x.DataRateEnum == model.SelectedDataRate.DataRateEnum);

            TcpDialog = model.TcpDialog;

            NetworkAddress = new ValidationObject<string>(true);
            NetworkAddress.Validations.Add(new IpAddressRule());
            NetworkAddress.Value = model.NetworkAddress.Value;
            IsUser = model.IsUser;

            Port = new ValidationObject<uint>(true);
            Port.Validations.Add(new PortRule());
            Port.Value = model.Port.Value;
        }

        /// <summary>
        /// Returns false at once until IsSaveModel is true, and then runs the same checks as
        /// ValidateFormFromDialog.
        /// </summary>
        public bool ValidateForm()
        {
            if (!IsSaveModel)
                return false;
            // For ModbusTCP, the single & makes both Address and NetworkAddress run their checks.
            // The && operators then stop at the first failure, so TimeOut is skipped if either of
            // those fails, and Port is skipped if TimeOut fails. Other protocols check Address and
            // then TimeOut, which is skipped if Address fails.
            return SelectedProtocol.Protocol == Protocol.ModbusTCP
                ? Address.Validate() & NetworkAddress.Validate() && TimeOut.Validate() && Port.Validate()
                : Address.Validate() && TimeOut.Validate();
        }

        /// <summary>
        /// Same checks as ValidateForm but without the IsSaveModel gate, so it validates every time
        /// it is called.
        /// </summary>
        public bool ValidateFormFromDialog()
        {
            return SelectedProtocol.Protocol == Protocol.ModbusTCP
                ? Address.Validate() & NetworkAddress.Validate() && TimeOut.Validate() && Port.Validate()
                : Address.Validate() && TimeOut.Validate();
        }

        /// <summary>
        /// Only ModbusRTU and ModbusTCP change the flags; any other protocol leaves RtuDialog and
        /// TcpDialog as they were.
        /// </summary>
        private void ChangeDialog()
        {
            if (SelectedProtocol.Protocol == Protocol.ModbusRTU)
            {
                RtuDialog = true;
                TcpDialog = false;
            }

            if (SelectedProtocol.Protocol == Protocol.ModbusTCP)
            {
                RtuDialog = false;
                TcpDialog = true;
            }
            // Raised every time, because the setters stay silent when a flag already holds the new
            // value.
            RaisePropertyChanged(()=>RtuDialog);
            RaisePropertyChanged(() => TcpDialog);

        }
    }
}
