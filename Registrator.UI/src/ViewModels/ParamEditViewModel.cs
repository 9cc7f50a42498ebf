/*
 * Drives the screen that creates, edits or deletes one Modbus parameter of a module template, and
 * the yes/no dialog that confirms deletion. ParamEditViewModel receives a ParamEditModel in
 * Prepare and copies an existing parameter into validated fields and two spinner lists, or starts
 * a blank parameter. On save it writes the fields back into that same parameter object and passes
 * it to the template facade's add or edit call. Prepare must run before any command or
 * IsTemplateEditable is used, since they read the model it stores. Deletion goes through
 * QuestionDialogViewModel, which reports the user's choice back through IDialogClose.Close as a
 * key and a bool, and each successful operation navigates back to the module input edit screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiscUtil.Conversion;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Jalmenex.Base;
using Registrator.Core.Common;
using Registrator.Core.Communication;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Models.Spinner;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    #region ParamEditViewModel

    /// <summary>
    /// Keeps the model passed to Prepare in _model; on save, the ModbusParameter inside it is
    /// changed in place rather than replaced.
    /// </summary>
    public class ParamEditViewModel : MvxViewModel<ParamEditModel>, IToolbar, IDialogClose, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly ITemplateManagmentFacade _managmentTemplate;
        private readonly IUserManager _userManager;

        private ParamEditModel _model;

        private ValidationObject<string> _name;

        private SpinnerModel<UiModbusFunction> _modbusItems;

        private ValidationObject<int> _address;

        private SpinnerModel<DataType> _formatDataItems;

        private ValidationObject<int> _precision;

        private ValidationObject<double> _multiplier;

        /// <summary>
        /// _byteOrder and _registerOrder hold the enum values, while the bindable ByteOrder and
        /// RegisterOrder properties expose them as bools, with true meaning BigEndian.
        /// </summary>
        private Endianness _byteOrder;

        private Endianness _registerOrder;

        /// <summary>
        /// Each validated field starts with its rule attached. Both spinners are filled with every
        /// value of their enum in declaration order, so Items.First() in Prepare is the first
        /// declared enum member.
        /// </summary>
        public ParamEditViewModel(ICustomNavigation navigationService, ITemplateManagmentFacade managmentTemplate, IUserManager userManager)
        {
            this._navigationService = navigationService;
            this._managmentTemplate = managmentTemplate;
            this._userManager = userManager;
            this.Name = new ValidationObject<string>(true);
            this.Name.Validations.Add(new NameLengthRule());
            this.Address = new ValidationObject<int>(true);
            this.Address.Validations.Add(new AddressRegisterRule());
            this.Precision = new ValidationObject<int>(true);
            this.Precision.Validations.Add(new PrecisionParamRule());
            this.Multiplier = new ValidationObject<double>(true);
            this.Multiplier.Validations.Add(new MultiplierParamRule());
            this.ModbusItems = new SpinnerModel<UiModbusFunction>(this._navigationService, null, "Функция чтения");
            this.ModbusItems.AddRange(Enum.GetValues(typeof(UiModbusFunction)).Cast<UiModbusFunction>().ToList());
            this.FormatDataItems = new SpinnerModel<DataType>(this._navigationService, null, "Формат данных");
            this.FormatDataItems.AddRange(Enum.GetValues(typeof(DataType)).Cast<DataType>().ToList());
        }

        /// <summary>
        /// Each setter ignores an equal value and otherwise also raises a change for SaveCommand.
        /// These setters replace the whole ValidationObject; editing its Value does not pass
        /// through here.
        /// </summary>
        public ValidationObject<string> Name
        {
            get => this._name;
            set
            {
                if (Equals(this._name, value)) return;
                this._name = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        public SpinnerModel<UiModbusFunction> ModbusItems
        {
            get => this._modbusItems;
            set
            {
                if (Equals(this._modbusItems, value)) return;
                this._modbusItems = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.ModbusItems);
            }
        }

        public ValidationObject<int> Address
        {
            get => this._address;
            set
            {
                if (Equals(this._address, value)) return;
                this._address = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.Address);
            }
        }

        public SpinnerModel<DataType> FormatDataItems
        {
            get => this._formatDataItems;
            set
            {
                if (Equals(this._formatDataItems, value)) return;
                this._formatDataItems = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.FormatDataItems);
            }
        }

        public ValidationObject<int> Precision
        {
            get => this._precision;
            set
            {
                if (Equals(this._precision, value)) return;
                this._precision = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.Precision);
            }
        }

        public ValidationObject<double> Multiplier
        {
            get => this._multiplier;
            set
            {
                if (Equals(this._multiplier, value)) return;
                this._multiplier = value;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.Multiplier);
            }
        }

        /// <summary>
        /// Unlike the other setters there is no equality check, so assigning the same value still
        /// raises both notifications; false maps to LittleEndian.
        /// </summary>
        public bool ByteOrder
        {
            get => this._byteOrder == Endianness.BigEndian;
            set
            {
                this._byteOrder = value ? Endianness.BigEndian : Endianness.LittleEndian;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.ByteOrder);
            }
        }

        public bool RegisterOrder
        {
            get => this._registerOrder == Endianness.BigEndian;
            set
            {
                this._registerOrder = value ? Endianness.BigEndian : Endianness.LittleEndian;
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.RegisterOrder);
            }
        }

        /// <summary>
        /// Reads the model stored by Prepare, so it depends on Prepare having run first.
        /// </summary>
        public bool IsTemplateEditable => this._model.IsTemplateEdit;

        public bool IsParamValueVisible => true;

        /// <summary>
        /// In the load case, an existing ModbusParameter is copied into the fields. In the other
        /// case, a null one is replaced with a new ModbusParameter whose Name is an empty
        /// dictionary, which Save can then add the ru-RU entry to.
        /// </summary>
        public override void Prepare(ParamEditModel parameter)
        {
            this._model = parameter;
            this.RaisePropertyChanging(this.ModbusItems);
            this.RaisePropertyChanging(this.FormatDataItems);
            if (this._model.ModbusParameter != null)
            {
                this.IsEditPage = this._model.IsTemplateEdit;
                // Only the ru-RU entry of the localized name is edited; Save writes back just that
                // key, leaving other cultures in the dictionary as they are.
                this.Name.Value = parameter.ModbusParameter.Name["ru-RU"];
                this.Address.Value = parameter.ModbusParameter.Address;
                // The UI enum and the stored read function are matched by numeric value, not by
                // name. A stored function with value 3 selects the UiModbusFunction item whose
                // value is 3; if none matches, the first item is selected so the spinner is never
                // empty.
                var modbusFunction = this.ModbusItems.Items.FirstOrDefault(x => (int)x.Value == (int)parameter.ModbusParameter.ReadFunction);
                this.ModbusItems.SelectedItem = modbusFunction ?? this.ModbusItems.Items.First();
                // Data types share one enum and are compared directly, with the same fallback to
                // the first item.
                var dataType = this.FormatDataItems.Items.FirstOrDefault(x => x.Value == parameter.ModbusParameter.DataType);
                this.FormatDataItems.SelectedItem = dataType ?? this.FormatDataItems.Items.First();
                this.Precision.Value = parameter.ModbusParameter.Precision;
                this.Multiplier.Value = parameter.ModbusParameter.Multiplier;
                this.ByteOrder = parameter.ModbusParameter.BytesOrder == Endianness.BigEndian;
                this.RegisterOrder = parameter.ModbusParameter.RegistersOrder == Endianness.BigEndian;
            }
            else
            {
                this.IsEditPage = false;
                parameter.ModbusParameter = new ModbusParameter();
                parameter.ModbusParameter.Name = new System.Collections.Generic.Dictionary<string, string>();
                this.ModbusItems.SelectedItem = this.ModbusItems.Items.First();
                this.FormatDataItems.SelectedItem = this.FormatDataItems.Items.First();
                // A new parameter starts with multiplier 1, while name, address and precision keep
                // the defaults of their ValidationObject.
                this.Multiplier.Value = 1;
            }
        }

        /// <summary>
        /// When the current user lacks the device-management right, a message dialog is shown with
        /// text localized for that user; the method does nothing else.
        /// </summary>
        public override async Task Initialize()
        {
            if (!this.HavePermission)
            {
                await this._navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
            }
        }

        /// <summary>
        /// Uses the non-short-circuit &amp; so every field's Validate runs even after an earlier
        /// one fails.
        /// </summary>
        private bool Validate()
        {
            return this.Name.Validate() & this.Address.Validate() & this.Precision.Validate() & this.Multiplier.Validate();
        }

        #region command

        /// <summary>
        /// Each command is created on first access and cached in its field, with a one-second
        /// TimeSpan passed to the project's MvxRelayCommand.
        /// </summary>
        private Commands.MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand => this._backCommand ?? (this._backCommand = new Commands.MvxRelayCommand(() => { this.Back(); }, TimeSpan.FromSeconds(1)));

        private Commands.MvxRelayCommand _saveCommand;
        public IMvxCommand SaveCommand => this._saveCommand ?? (this._saveCommand = new Commands.MvxRelayCommand(this.Save, TimeSpan.FromSeconds(1)));

        private Commands.MvxRelayCommand _deleteCommand;
        /// <summary>
        /// An existing parameter (IsEdit) needs confirmation. The question dialog gets this view
        /// model as its IDialogClose and the key delete_param, which Close later matches; an
        /// unsaved parameter just navigates back.
        /// </summary>
        public IMvxCommand DeleteCommand => this._deleteCommand ?? (this._deleteCommand = new Commands.MvxRelayCommand(() =>
        {
            if (this._model.IsEdit) this._navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("delete_param", "Удалить параметр?", this));
            else this.Back();
        }, TimeSpan.FromSeconds(1)));

        private Commands.MvxRelayCommand _cancelCommand;
        public IMvxCommand CancelCommand => this._cancelCommand ?? (this._cancelCommand = new Commands.MvxRelayCommand(() =>
       {
           this.Back();
       }, TimeSpan.FromSeconds(1)));

        private bool _isEditPage;
        public bool IsEditPage
        {
            get => this._isEditPage;
            set
            {
                if (this._isEditPage == value) return;
                this._isEditPage = value;
                this.RaisePropertyChanged(() => this.IsEditPage);
            }
        }

        /// <summary>
        /// Evaluated on each access from the user manager's ActualUser.
        /// </summary>
        public bool HavePermission => this._userManager.ActualUser.CanDeviceManagment;

        #endregion

        #region Dialog

        /// <summary>
        /// Called by QuestionDialogViewModel with a KeyValuePair of the dialog key and the answer;
        /// any other result type, another key, or a false answer does nothing. On a confirmed
        /// delete, the facade removes the parameter from the template named by the module's
        /// TemplateCode. The user then either returns to the module screen or sees the localized
        /// message for the returned error code.
        /// </summary>
        public void Close(object result)
        {
            if (result is System.Collections.Generic.KeyValuePair<string, bool> dialogResult)
            {
                if (dialogResult.Key == "delete_param")
                {
                    if (!dialogResult.Value) return;
                    var result1 = this._managmentTemplate.DeleteParameter(this._model.ModuleModel.GetData().TemplateCode, this._model.ModbusParameter);
                    if (!result1.IsError) this.Back();
                    else
                    {
                        this._navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(result1.ErrorCode)));
                    }
                }
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// The navigation task is discarded, so callers continue without waiting for the module
        /// input edit screen.
        /// </summary>
        public void Back()
        {
            _ = this._navigationService.Navigate<ModuleInputEditViewModel, ModuleEditModel>(this._model.ModuleModel);
        }

        /// <summary>
        /// Stops without feedback from this method if validation fails. Otherwise it sets or adds
        /// the ru-RU name and copies every field into the model's ModbusParameter before calling
        /// the facade, so that object is already changed even when the facade then reports an
        /// error.
        /// </summary>
        private void Save()
        {
            if (!this.Validate()) return;
            //SAVE
            if (this._model.ModbusParameter.Name.ContainsKey("ru-RU")) this._model.ModbusParameter.Name["ru-RU"] = this.Name.Value;
            else this._model.ModbusParameter.Name.Add("ru-RU", this.Name.Value);
            // The validated int is narrowed to the ushort register address.
            this._model.ModbusParameter.Address = (ushort)this.Address.Value;
            // Converted back to ModbusReadFunction by numeric value, the reverse of the match in
            // Prepare.
            this._model.ModbusParameter.ReadFunction = (ModbusReadFunction)this.ModbusItems.SelectedItem.Value;
            this._model.ModbusParameter.DataType = this.FormatDataItems.SelectedItem.Value;
            this._model.ModbusParameter.Precision = this.Precision.Value;
            this._model.ModbusParameter.Multiplier = this.Multiplier.Value;
            // The enum fields are written directly rather than through the bool properties.
            this._model.ModbusParameter.BytesOrder = this._byteOrder;
            this._model.ModbusParameter.RegistersOrder = this._registerOrder;
            Result<bool, ManagmentParamCode> result;
            // IsEdit, not IsTemplateEdit, decides between updating and adding; both calls target
            // the template code of the module being edited.
            if (this._model.IsEdit)
            {
                result = this._managmentTemplate.EditParameter(this._model.ModuleModel.GetData().TemplateCode, this._model.ModbusParameter);
                if (!result.IsError) this.Back();
                else
                {
                    this._navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(result.ErrorCode)));
                }
            }
            else
            {
                //add code
                this._model.ModbusParameter.Code = $"code{this._model.ModbusParameter.Address}.{DateTime.Now.Ticks}";
                // The Code set just before is built from "code", the address, a dot and the
                // current local tick count: address 100 gives code100. followed by the ticks, so
                // two parameters at one address get different codes unless created within the same
                // tick.
                var result2 = this._managmentTemplate.AddParameter(this._model.ModuleModel.GetData().TemplateCode, this._model.ModbusParameter);
                if (!result2.IsError) this.Back();
                else
                {
                    this._navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(result2.ErrorCode)));
                }
            }
        }

        #endregion
    }

    #endregion

    #region QuestionDialogViewModel

    /// <summary>
    /// Generic yes/no dialog that does not act on the answer itself but hands it, tagged with the
    /// model's Key, to the IDialogClose given in its model.
    /// </summary>
    public class QuestionDialogViewModel : MvxViewModel<QuestionDialogModel>
    {
        private readonly ICustomNavigation _navigationService;
        private QuestionDialogModel _model;
        public QuestionDialogModel Model
        {
            get => this._model;
            set
            {
                if (Equals(this._model, value)) return;
                this._model = value;
                this.RaisePropertyChanged(() => this.Model);
            }
        }

        public QuestionDialogViewModel(ICustomNavigation navigationService)
        {
            this._navigationService = navigationService;
        }

        /// <summary>
        /// The owner is notified before the dialog closes itself; for delete_param, a false answer
        /// makes ParamEditViewModel.Close return without action.
        /// </summary>
        public void NegativeClick()
        {
            this.Model.DialogClose.Close(new System.Collections.Generic.KeyValuePair<string, bool>(this.Model.Key, false));
            this._navigationService.Close(this);
        }

        /// <summary>
        /// Same order as NegativeClick but with true, which for the delete_param key makes the
        /// owner delete the parameter.
        /// </summary>
        public void PositiveClick()
        {
            this.Model.DialogClose.Close(new System.Collections.Generic.KeyValuePair<string, bool>(this.Model.Key, true));
            this._navigationService.Close(this);
        }

        /// <summary>
        /// Set through the Model property so views bound to it are notified.
        /// </summary>
        public override void Prepare(QuestionDialogModel parameter)
        {
            this.Model = parameter;
        }
    }


    #endregion
}
