/*
 * Holds the editable state of one channel for binding: its name, device channel number, color,
 * module and register choices, four alarm and warning limits, scale ends and a recording flag.
 * Each property raises a change notification only when its value actually changes. An instance is
 * built empty from an id or an init model through InitEmpty, or as a copy of another instance.
 * Both paths wire the four limit objects to one shared ChannelLimitRule plus a BlockValueRule
 * each, and subscribe them to a common handler. After that, any change to a limit's Value or
 * IsEditable revalidates all four limits together.
 */
using MvvmCross.ViewModels;
using Registrator.Core.Models.Managment;
using Registrator.UI.Models.Spinner;
using Registrator.UI.Validation.Rules;
using System;
using System.Collections.Generic;

namespace Registrator.UI.Models
{
    /// <summary>
    ///     Отображаемая модель для создания и редактирования каналов
    /// </summary>
    public class ChannelEditModel : MvxNotifyPropertyChanged
    {
        #region Свойства

        /// <summary>
        ///     Внутренний идентификатор канала
        /// </summary>
        private int _id;
        /// <summary>
        /// Every setter in this class follows one pattern: it compares the new value with the
        /// stored one and returns early when they are equal, so bindings get PropertyChanged only
        /// on a real change.
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) 
                    return;

                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        ///     Модель исходных данных
        /// </summary>
        private ChannelInitModel _initModel;
        /// <summary>
        /// Equals falls back to reference equality unless ChannelInitModel overrides it, so this
        /// check is only as deep as that type's Equals.
        /// </summary>
        public ChannelInitModel InitModel
        {
            get => _initModel;
            set
            {
                if (Equals(_initModel, value)) 
                    return;

                _initModel = value;
                RaisePropertyChanged(() => InitModel);
            }
        }

        /// <summary>
        ///     Имя канала
        /// </summary>
        private ValidationObject<string> _name;
        /// <summary>
        /// Assigning a new object here replaces the whole ValidationObject, and rules added to the
        /// old one, such as the length rule from InitEmpty, do not carry over.
        /// </summary>
        public ValidationObject<string> Name
        {
            get => _name;
            set
            {
                if (Equals(_name, value)) 
                    return;

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        ///     Список доступных каналов устройства
        /// </summary>
        private List<int> _channels;
        /// <summary>
        /// List&lt;int&gt; does not override Equals, so this check compares references: a new list
        /// with the same numbers still raises PropertyChanged, while changing items inside the
        /// current list raises nothing.
        /// </summary>
        public List<int> Channels
        {
            get => _channels;
            set
            {
                if (Equals(_channels, value)) 
                    return;

                _channels = value;
                RaisePropertyChanged(() => Channels);
            }
        }

        /// <summary>
        ///     Выбранный из списка канал
        /// </summary>
        private int _selectedChannelNumber;
        public int SelectedChannelNumber
        {
            get => _selectedChannelNumber;
            set
            {
                if (_selectedChannelNumber == value) 
                    return;

                _selectedChannelNumber = value;
                RaisePropertyChanged(() => SelectedChannelNumber);
            }
        }

        /// <summary>
        ///     Цвет в HEX-формате
        /// </summary>
        private string _channelColor;
        /// <summary>
        /// The ordinal comparison is case-sensitive, so changing "ff0000" to "FF0000" counts as a
        /// change and notifies.
        /// </summary>
        public string ChannelColor
        {
            get => _channelColor;
            set
            {
                if (string.Equals(_channelColor, value, StringComparison.Ordinal)) 
                    return;

                _channelColor = value;
                RaisePropertyChanged(() => ChannelColor);
            }
        }

        /// <summary>
        ///     Список доступных модулей для рассматриваемого прибора
        /// </summary>
        private List<SpinnerDeviceConfig> _modules;
        public List<SpinnerDeviceConfig> Modules
        {
            get => _modules;
            set
            {
                if (Equals(_modules, value)) 
                    return;

                _modules = value;
                RaisePropertyChanged(() => Modules);
            }
        }

        /// <summary>
        ///     Выбранный из списка модуль
        /// </summary>
        private SpinnerDeviceConfig _selectedModule;
        public SpinnerDeviceConfig SelectedModule
        {
            get => _selectedModule;
            set
            {
                if (Equals(_selectedModule, value)) 
                    return;

                _selectedModule = value;
                RaisePropertyChanged(() => SelectedModule);
            }
        }

        /// <summary>
        ///     Список доступных регистров устройства
        /// </summary>
        private List<RegisterModel> _registers;
        public List<RegisterModel> Registers
        {
            get => _registers;
            set
            {
                if (Equals(_registers, value)) 
                    return;

                _registers = value;
                RaisePropertyChanged(() => Registers);
            }
        }

        /// <summary>
        ///     Выбранный из списка регистр устройства
        /// </summary>
        private RegisterModel _selectedRegister;
        public RegisterModel SelectedRegister
        {
            get => _selectedRegister;
            set
            {
                if (Equals(_selectedRegister, value)) 
                    return;

                _selectedRegister = value;
                RaisePropertyChanged(() => SelectedRegister);
            }
        }

        /// <summary>
        ///     Максимальное значение АВАРИИ
        /// </summary>
        private ValidationObject<double> _alarmMaxValue;
        /// <summary>
        /// The four limit properties share this shape. A fresh ValidationObject assigned here gets
        /// none of the shared limit rule, BlockValueRule or revalidation handler, because only the
        /// constructors and InitEmpty attach those.
        /// </summary>
        public ValidationObject<double> AlarmMaxValue
        {
            get => _alarmMaxValue;
            set
            {
                if (Equals(_alarmMaxValue, value)) 
                    return;
                _alarmMaxValue = value;
                RaisePropertyChanged(() => AlarmMaxValue);
            }
        }

        /// <summary>
        ///     Минимальное значение АВАРИИ
        /// </summary>
        private ValidationObject<double> _alarmMinValue;
        public ValidationObject<double> AlarmMinValue
        {
            get => _alarmMinValue;
            set
            {
                if (Equals(_alarmMinValue, value))
                    return;
                _alarmMinValue = value;
                RaisePropertyChanged(() => AlarmMinValue);
            }
        }

        /// <summary>
        ///     Максимальное значение предупреждения
        /// </summary>
        private ValidationObject<double> _warningMaxValue;
        public ValidationObject<double> WarningMaxValue
        {
            get => _warningMaxValue;
            set
            {
                if (Equals(_warningMaxValue, value)) 
                    return;
                _warningMaxValue = value;
                RaisePropertyChanged(() => WarningMaxValue);
            }
        }

        /// <summary>
        ///     Минимальное значение предупреждения
        /// </summary>
        private ValidationObject<double> _warningMinValue;
        public ValidationObject<double> WarningMinValue
        {
            get => _warningMinValue;
            set
            {
                if (Equals(_warningMinValue, value)) 
                    return;
                _warningMinValue = value;
                RaisePropertyChanged(() => WarningMinValue);
            }
        }

        /// <summary>
        ///     Значение 20мA
        /// </summary>
        private double _scaleMax;
        /// <summary>
        /// Plain == on double skips equal values, but NaN never equals itself, so assigning NaN
        /// raises PropertyChanged every time.
        /// </summary>
        public double ScaleMax
        {
            get => _scaleMax;
            set
            {
                if (_scaleMax == value) 
                    return;

                _scaleMax = value;
                RaisePropertyChanged(() => ScaleMax);
            }
        }

        /// <summary>
        ///     Значение 4мА
        /// </summary>
        private double _scaleMin;
        public double ScaleMin
        {
            get => _scaleMin;
            set
            {
                if (_scaleMin == value) 
                    return;

                _scaleMin = value;
                RaisePropertyChanged(() => ScaleMin);
            }
        }

        /// <summary>
        ///     Запись данных
        /// </summary>
        private bool _isRecord;
        public bool IsRecord
        {
            get => _isRecord;
            set
            {
                if (_isRecord == value) 
                    return;

                _isRecord = value;
                RaisePropertyChanged(() => IsRecord);
            }
        }

        /// <summary>
        ///     Имя юнита измерений
        /// </summary>
        private string _measureType;
        public string MeasureType
        {
            get => _measureType;
            set
            {
                if (string.Equals(_measureType, value, StringComparison.Ordinal)) 
                    return;

                _measureType = value;
                RaisePropertyChanged(() => MeasureType);
            }
        }

        /// <summary>
        ///     Признак того, что изменения были сохранены
        /// </summary>
        private bool _isSaved;
        public bool IsSaved
        {
            get => _isSaved;
            set
            {
                if (_isSaved == value) 
                    return;

                _isSaved = value;
                RaisePropertyChanged(() => IsSaved);
            }
        }

        #endregion

        #region Конструкторы
        /// <summary>
        /// Copy constructor: Channels, Modules and Registers are assigned by reference and stay
        /// shared with the source. Name, SelectedRegister and the four limits are rebuilt as new
        /// objects, so edits to them do not reach the source. The source's Name, SelectedRegister
        /// and limit properties must be non-null, or member access throws NullReferenceException.
        /// </summary>
        public ChannelEditModel(ChannelEditModel model)
        {
            Id = model.Id;
            InitModel = model.InitModel;
            // Name is rebuilt from the source's Value with the second argument fixed to true, and
            // no validation rules are attached to it here.
            Name = new ValidationObject<string>(model.Name.Value, true);
            Channels = model.Channels;
            SelectedChannelNumber = model.SelectedChannelNumber;
            ChannelColor = model.ChannelColor;
            Modules = model.Modules;
            SelectedModule = model.SelectedModule;
            Registers = model.Registers;
            // A new RegisterModel is built from the source's code and name, so it is a different
            // instance from any item in the shared Registers list.
            SelectedRegister = new RegisterModel(model.SelectedRegister.RegisterCode, model.SelectedRegister.Name);

            // Each limit copies Value and IsEditable into a new object, so the rules and handler
            // added below belong only to this model.
            AlarmMaxValue = new ValidationObject<double>(model.AlarmMaxValue.Value, model.AlarmMaxValue.IsEditable);
            AlarmMinValue = new ValidationObject<double>(model.AlarmMinValue.Value, model.AlarmMinValue.IsEditable);
            WarningMaxValue = new ValidationObject<double>(model.WarningMaxValue.Value, model.WarningMaxValue.IsEditable);
            WarningMinValue = new ValidationObject<double>(model.WarningMinValue.Value, model.WarningMinValue.IsEditable);

            ScaleMax = model.ScaleMax;
            ScaleMin = model.ScaleMin;
            IsRecord = model.IsRecord;
            MeasureType = model.MeasureType;
            IsSaved = model.IsSaved;

            // One rule instance receives all four limits in the order alarm max, warning max,
            // warning min, alarm min, and is added to each of them, so each limit is checked
            // against the others. Keep this block in step with the same wiring in InitEmpty.
            _limitRule = new ChannelLimitRule(AlarmMaxValue, WarningMaxValue, WarningMinValue, AlarmMinValue);
            AlarmMaxValue.Validations.Add(_limitRule);
            WarningMaxValue.Validations.Add(_limitRule);
            WarningMinValue.Validations.Add(_limitRule);
            AlarmMinValue.Validations.Add(_limitRule);

            AlarmMaxValue.Validations.Add(new BlockValueRule());
            WarningMaxValue.Validations.Add(new BlockValueRule());
            WarningMinValue.Validations.Add(new BlockValueRule());
            AlarmMinValue.Validations.Add(new BlockValueRule());

            // Handlers are attached only after all values are assigned, so setting the initial
            // values does not start a revalidation.
            AlarmMaxValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            WarningMaxValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            WarningMinValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            AlarmMinValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
        }

        /// <summary>
        /// Despite its name, this handler serves all four limits and ignores sender. A change to
        /// Value or IsEditable on any one limit revalidates all four, because the shared
        /// ChannelLimitRule can change the result for the limits that were not edited. For example,
        /// moving AlarmMaxValue from 10 to 50 also reruns WarningMaxValue's checks. Any other
        /// property name returns early, so only these two start a round of validation.
        /// </summary>
        private void AlarmMaxValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsEditable" && e.PropertyName != "Value") 
                return;

            AlarmMaxValue.Validate();
            WarningMaxValue.Validate();
            WarningMinValue.Validate();
            AlarmMinValue.Validate();
        }

        /// <summary>
        /// Takes Id from the init model and keeps a reference to it; all other state starts from
        /// the InitEmpty defaults.
        /// </summary>
        public ChannelEditModel(ChannelInitModel initModel)
        {
            Id = initModel.Id;
            InitModel = initModel;
            InitEmpty();
        }

        /// <summary>
        /// InitModel stays null on this path, so code reading it from such a model must handle
        /// null.
        /// </summary>
        public ChannelEditModel(int id)
        {
            Id = id;
            InitEmpty();
        }
        #endregion

        #region Служебные методы и правила

        /// <summary>
        /// Single rule object shared by the four limit ValidationObjects. Each construction path
        /// replaces it with a rule bound to the limits it has just created.
        /// </summary>
        private ChannelLimitRule _limitRule;

        /// <summary>
        /// Sets Name, color, limits, scale, measure type and flags to defaults, then wires
        /// validation. Channels, Modules, Registers and the selections are left at their default
        /// null or 0. It is called only from the two non-copy constructors.
        /// </summary>
        private void InitEmpty()
        {
            // Only this path attaches NameLengthRule to Name.
            Name = new ValidationObject<string>(true);
            Name.Validations.Add(new NameLengthRule());
            ChannelColor = "";

            // Вводитм дефолтные значения, которые - возможно - переопределятся при загрузке прибора
            AlarmMaxValue = new ValidationObject<double>(0, false);
            AlarmMinValue = new ValidationObject<double>(0, false);
            WarningMaxValue = new ValidationObject<double>(0, false);
            WarningMinValue = new ValidationObject<double>(0, false);
            ScaleMax = 0;
            ScaleMin = 0;
            IsRecord = false;
            MeasureType = "";
            IsSaved = false;

            // Same wiring as the copy constructor: the shared limit rule first, then a per-limit
            // BlockValueRule, then the handler, so later value changes revalidate all four limits.
            _limitRule = new ChannelLimitRule(AlarmMaxValue, WarningMaxValue, WarningMinValue, AlarmMinValue);
            AlarmMaxValue.Validations.Add(_limitRule);
            WarningMaxValue.Validations.Add(_limitRule);
            WarningMinValue.Validations.Add(_limitRule);
            AlarmMinValue.Validations.Add(_limitRule);

            AlarmMaxValue.Validations.Add(new BlockValueRule());
            WarningMaxValue.Validations.Add(new BlockValueRule());
            WarningMinValue.Validations.Add(new BlockValueRule());
            AlarmMinValue.Validations.Add(new BlockValueRule());

            AlarmMaxValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            WarningMaxValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            WarningMinValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
            AlarmMinValue.PropertyChanged += AlarmMaxValue_PropertyChanged;
        }

        #endregion
    }
}
