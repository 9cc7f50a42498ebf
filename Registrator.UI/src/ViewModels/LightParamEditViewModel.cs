/*
 * Runs the page for adding or editing one Modbus parameter of a module template. Prepare receives
 * a LightParamEditModel. When it already holds a ModbusParameter, its Russian name and its address
 * are copied into the two validated fields. When it holds none, a new parameter is created in
 * place. SaveCommand validates both fields, writes them back into that parameter and sends it to
 * the template facade under the module's TemplateCode, calling EditParameter or AddParameter as
 * _model.IsEdit decides. Deleting goes through a yes/no dialog whose answer arrives in Close.
 * Every way out, Back included, returns to the module output page with the same module model.
 */
namespace Registrator.UI.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using MvvmCross.ViewModels;
    using Registrator.Core;
    using Registrator.Core.Communication;
    using Registrator.Core.Models.Managment;
    using Registrator.Core.Templates;
    using Registrator.Core.Users;
    using Registrator.UI.Commands;
    using Registrator.UI.Models;
    using Registrator.UI.Models.Dialog;
    using Registrator.UI.Validation.Rules;

    /// <summary>
    /// Вью-модель страницы добавления/редактирования быстрывх параметров модуля.
    /// </summary>
    public class LightParamEditViewModel : MvxViewModel<LightParamEditModel>, IToolbar, IDialogClose, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly ITemplateManagmentFacade _managmentTemplate;
        private readonly IUserManager _userManager;
        /// <summary>
        /// The navigation parameter is kept as a reference, so every change made through _model
        /// also changes the object the caller passed in.
        /// </summary>
        private LightParamEditModel _model;
        private ValidationObject<string> name;
        private ValidationObject<int> _address;
        private MvxRelayCommand _backCommand;
        private MvxRelayCommand _saveCommand;
        private MvxRelayCommand _deleteCommand;
        private MvxRelayCommand _cancelCommand;
        private bool isEditPage;

        /// <summary>
        /// The two validation rules are attached here once, and Validate evaluates them before
        /// every save.
        /// </summary>
        public LightParamEditViewModel(
            ICustomNavigation navigationService,
            ITemplateManagmentFacade managmentTemplate,
            IUserManager userManager)
        {
            _navigationService = navigationService;
            _managmentTemplate = managmentTemplate;
            _userManager = userManager;

            // Добавляем правило валидации для имени ресурса
            Name = new ValidationObject<string>(true);
            Name.Validations.Add(new NameLengthRule());

            Address = new ValidationObject<int>(true);
            Address.Validations.Add(new AddressRegisterRule());
        }

        /// <summary>
        /// Возвращает или задает назвние ресурса.
        /// </summary>
        public ValidationObject<string> Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (Equals(name, value))
                {
                    return;
                }

                name = value;
                // SaveCommand is announced along with Name, so that bound controls look at the
                // command again when the name object changes.
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Возвращает или задает адрес регистра.
        /// </summary>
        public ValidationObject<int> Address
        {
            get
            {
                return this._address;
            }

            set
            {
                if (Equals(_address, value))
                {
                    return;
                }

                _address = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Address);
            }
        }

        /// <summary>
        /// Возвращает значение, доступен ли адрес регистра.
        /// </summary>
        public bool IsTemplateEditable
        {
            get
            {
                // Reads the caller's IsTemplateEdit flag straight from the model, so Prepare must
                // have run before the view binds to this property.
                return _model.IsTemplateEdit;
            }
        }

        /// <summary>
        /// Подготовка к инициализации страницы при переходе.
        /// </summary>
        /// <param name="parameter">Параметр перехода.</param>
        public override void Prepare(LightParamEditModel parameter)
        {
            // A ModbusParameter that is already present marks edit mode. A null one marks add
            // mode.
            _model = parameter;
            if (_model.ModbusParameter != null)
            {
                // The displayed name is the entry stored under the ru-RU key of the parameter's
                // name dictionary.
                Name.Value = parameter.ModbusParameter.Name["ru-RU"];
                Address.Value = parameter.ModbusParameter.Address;
                IsEditPage = true;
                return;
            }

            IsEditPage = false;
            // parameter and _model are the same object, so the new empty parameter and its empty
            // name dictionary are what SaveCommand later fills.
            parameter.ModbusParameter = new ModbusParameter();
            parameter.ModbusParameter.Name = new System.Collections.Generic.Dictionary<string, string>();
        }

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        /// <returns>Ничего.</returns>
        public override async Task Initialize()
        {
            if (!HavePermission)
            {
                // Without permission, only a message dialog is shown. The page itself stays open.
                await _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocaleByUser()));
            }
        }

        /// <summary>
        /// Выполняет валидацию.
        /// </summary>
        /// <returns>Результат валидации..</returns>
        private bool Validate()
        {
            // The &= operator, unlike &&, makes both Validate calls always run, even when the name
            // already failed.
            bool isValid = true;
            isValid &= Name.Validate();
            isValid &= Address.Validate();
            return isValid;
        }

        /// <summary>
        /// Действие на кнопку назад.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                {
                    Back();
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку сохранить.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
                {
                    if (Validate())
                    {
                        // Only the ru-RU entry is written. Entries under any other key in the
                        // dictionary are left as they are.
                        if (_model.ModbusParameter.Name.ContainsKey("ru-RU"))
                        {
                            _model.ModbusParameter.Name["ru-RU"] = Name.Value;
                        }
                        else
                        {
                            _model.ModbusParameter.Name.Add("ru-RU", Name.Value);
                        }

                        // Address.Value is an int, and the parameter's address is set through a
                        // cast to ushort.
                        _model.ModbusParameter.Address = (ushort)Address.Value;

                        // The choice between edit and add follows the caller's IsEdit flag, not
                        // IsEditPage, which Prepare derived from whether a parameter was present.
                        if (_model.IsEdit) // Обработка события: нажата кнопка "Редактировать параметр"
                        {
                            // The parameter is sent under the TemplateCode of the module data the
                            // caller supplied.
                            var res = _managmentTemplate.EditParameter(_model.ModuleModel.GetData().TemplateCode, _model.ModbusParameter);
                            if (res.IsError == false) // Если запрос на редактирование прошел без ошибок
                            {
                                Back();
                            }
                            else // Если произошла ошибка во время редактирования - вывести ошибку
                            {
                                _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(res.ErrorCode)));
                            }
                        }
                        else // Обработка события: нажата кнопка "Добавить параметр"
                        {
                            // Формируем код
                            _model.ModbusParameter.Code = $"code{_model.ModbusParameter.Address}.{DateTime.Now.Ticks}";

                            // The code built just above is "code", then the address, a dot and the
                            // current tick count. For example, address 40 gives "code40." followed
                            // by the ticks, so the same address added at different times gets
                            // different codes.
                            var res = _managmentTemplate.AddParameter(_model.ModuleModel.GetData().TemplateCode, _model.ModbusParameter);
                            if (res.IsError == false) // Если запрос на сохранение прошел без ошибок
                            {
                                Back();
                            }
                            else // При ошибке во время сохранения - вывести ошибку
                            {
                                _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(res.ErrorCode)));
                            }
                        }
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку удалить.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
                {
                    // With IsEdit false there is nothing saved to delete, so the button simply
                    // goes back.
                    if (_model.IsEdit)
                    {
                        // The key delete_param and this view model as the owner route the dialog's
                        // answer to Close.
                        _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("delete_param", "Удалить параметр?", this));
                    }
                    else
                    {
                        Back();
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку отмена.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
                {
                    Back();
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Возвращает или задает значение, отображать панель редактирования или нет.
        /// </summary>
        public bool IsEditPage
        {
            get
            {
                return isEditPage;
            }

            set
            {
                if (isEditPage == value)
                {
                    return;
                }

                isEditPage = value;
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Возвращает значение, отображать ли программные кнопки ПУ.
        /// </summary>
        public bool HavePermission
        {
            get
            {
                // Comes from the logged-in user's CanDeviceManagment flag. Initialize checks it,
                // and it also decides whether the control buttons are shown.
                return _userManager.ActualUser.CanDeviceManagment;
            }
        }

        /// <summary>
        /// Событие на закрывающие диалогового окна.
        /// </summary>
        /// <param name="result">Результат диалога.</param>
        public void Close(object result)
        {
            // Only a KeyValuePair keyed delete_param is handled. A false value closes the dialog
            // without deleting.
            if (result is System.Collections.Generic.KeyValuePair<string, bool>)
            {
                var callBack = (System.Collections.Generic.KeyValuePair<string, bool>)result;
                if (callBack.Key == "delete_param")
                {
                    if (callBack.Value == false)
                    {
                        return;
                    }

                    // The parameter the page was opened with is deleted from the module's
                    // template, identified by its TemplateCode.
                    var res = _managmentTemplate.DeleteParameter(_model.ModuleModel.GetData().TemplateCode, _model.ModbusParameter);
                    if (res.IsError == false) // Если запрос на удаление прошел без ошибок
                    {
                        Back();
                    }
                    else // При ошибке во время удаления - вывести ошибку
                    {
                        _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(LocalizeWorker.GetLocale(res.ErrorCode)));
                    }
                }
            }
        }

        /// <summary>
        /// Событие назад.
        /// </summary>
        public void Back()
        {
            // Navigates with the module model received in Prepare, so the module page is rebuilt
            // from the same object.
            _navigationService.Navigate<ModuleOutputEditViewModel, ModuleEditModel>(_model.ModuleModel);
        }
    }
}
