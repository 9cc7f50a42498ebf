/*
 * Wraps one Modbus register as a bindable row. Each constructor fills the display strings either
 * from template data or from an existing ModbusParameter, and keeps the parameter object in
 * Modbus. EditParam hands that object to the row's click handler. Each text property raises a
 * change notification only when its value actually changes. The template constructor builds a new
 * ModbusParameter, turning its byte-order and register-order flags into Endianness values; the
 * other two constructors store the given parameter as it is. The display strings are computed
 * once, so later edits to them are not written back to Modbus.
 */
using System.Globalization;
using MiscUtil.Conversion;
using MvvmCross.ViewModels;
using Registrator.Core.Common;
using Registrator.Core.Communication;
using Registrator.DAL.Importer;
using Registrator.UI.ViewModels;

namespace Registrator.UI.Models
{
    /// <summary>
    /// Row view model for one Modbus register; the text properties are for display and Modbus holds
    /// the parameter object.
    /// </summary>
    public class ModuleParametersSettingModel : MvxNotifyPropertyChanged
    {
        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning the
                // same text again, or null over null, raises no PropertyChanged; the other setters
                // follow the same pattern.
                if (string.Equals(_code, value)) return;
                _code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        private int _number;

        public int Number
        {
            get => _number;
            set
            {
                if (_number == value) return;
                _number = value;
                RaisePropertyChanged(() => Number);
            }
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _readFunction;

        public string ReadFunction
        {
            get => _readFunction;
            set
            {
                if (string.Equals(_readFunction, value)) return;
                _readFunction = value;
                RaisePropertyChanged(() => ReadFunction);
            }
        }

        private string _address;

        public string Address
        {
            get => _address;
            set
            {
                if (string.Equals(_address, value)) return;
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        private string _dataType;

        public string DataType
        {
            get => _dataType;
            set
            {
                if (string.Equals(_dataType, value)) return;
                _dataType = value;
                RaisePropertyChanged(() => DataType);
            }
        }

        private string _precision;

        public string Precision
        {
            get => _precision;
            set
            {
                if (string.Equals(_precision, value)) return;
                _precision = value;
                RaisePropertyChanged(() => Precision);
            }
        }

        private string _multiplier;

        public string Multiplier
        {
            get => _multiplier;
            set
            {
                if (string.Equals(_multiplier, value)) return;
                _multiplier = value;
                RaisePropertyChanged(() => Multiplier);
            }
        }

        private bool _isEditable;

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value) return;
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        private bool _isTemplateEditable;

        public bool IsTemplateEditable
        {
            get => _isTemplateEditable;
            set
            {
                if (_isTemplateEditable == value) return;
                _isTemplateEditable = value;
                RaisePropertyChanged(() => IsTemplateEditable);
            }
        }

        /// <summary>
        /// Builds a ModbusParameter from template data; the name is stored only under the first
        /// configured culture.
        /// </summary>
        public ModuleParametersSettingModel(int counter, string code, ModbusParameterData parameter, bool isEditable, IRecyclerItem recyclerItem)
        {
            Code = code;
            Number = counter;
            Name = parameter.Name;
            // "D" writes the read function as its numeric code, not its name.
            ReadFunction = parameter.ReadFunction.ToString("D");
            Address = parameter.RegisterAddress.ToString();
            // Template rows show the raw Format string, while the ModbusParameter constructors
            // show the DataType enum name formatted with "G", so the same type may read
            // differently depending on its source.
            DataType = parameter.Format;
            // Every constructor sets IsEditable to true; the isEditable argument only drives
            // IsTemplateEditable.
            IsTemplateEditable = isEditable;
            IsEditable = true;
            // The invariant culture keeps a dot as the decimal separator whatever the device
            // locale is.
            Multiplier = parameter.Multiplier.ToString(CultureInfo.InvariantCulture);
            Precision = parameter.Precision.ToString();
            RecyclerItem = recyclerItem;
            // The dictionary holds a single entry under ru-RU, which is the key the other
            // constructors read Name from, so a parameter built here can be passed back into them.
            var name = new System.Collections.Generic.Dictionary<string, string> {
                { "ru-RU", Name }
            };
            // The new parameter gets ModbusWriteFunction.None, so it has no write function.
            // LowRegisterFirst picks the register order and LowByteFirst the byte order: true
            // becomes LittleEndian and false BigEndian. For example, LowRegisterFirst true with
            // LowByteFirst false gives little-endian register order with big-endian bytes. The
            // read function value is cast directly to ModbusReadFunction.
            _modbus = new ModbusParameter(Code,
                parameter.RegisterAddress,
                name,
                DataTypeConvertor.Convert(DataType),
                (ModbusReadFunction)parameter.ReadFunction,
                ModbusWriteFunction.None,
                parameter.LowRegisterFirst ? Endianness.LittleEndian : Endianness.BigEndian,
                parameter.LowByteFirst ? Endianness.LittleEndian : Endianness.BigEndian,
                parameter.BitmaskEnable,
                parameter.BitmaskNumber,
                parameter.Precision,
                (double)parameter.Multiplier
            );
        }
        
        /// <summary>
        /// Reuses the given parameter as Modbus instead of building a new one, so it keeps its own
        /// write function and endianness settings.
        /// </summary>
        public ModuleParametersSettingModel(int counter, string code, ModbusParameter parameter, bool isEditable,
            IRecyclerItem recyclerItem)
        {
            Code = code;
            Number = counter;
            // Throws if the name dictionary has no entry for the first configured culture.
            Name = parameter.Name["ru-RU"];
            ReadFunction = parameter.ReadFunction.ToString("D");
            Address = parameter.Address.ToString();
            DataType = parameter.DataType.ToString("G");
            IsTemplateEditable = isEditable;
            IsEditable = true;
            Multiplier = parameter.Multiplier.ToString(CultureInfo.InvariantCulture);
            Precision = parameter.Precision.ToString();
            _modbus = parameter;
            RecyclerItem = recyclerItem;
        }
        
        /// <summary>
        /// Builds a row with no click handler, so EditParam throws on it.
        /// </summary>
        public ModuleParametersSettingModel(int counter, string code, ModbusParameter parameter, bool isEditable)
        {
            Code = code;
            Number = counter;
            Name = parameter.Name["ru-RU"];
            ReadFunction = parameter.ReadFunction.ToString("D");
            Address = parameter.Address.ToString();
            DataType = parameter.DataType.ToString("G");
            IsTemplateEditable = isEditable;
            IsEditable = true;
            Multiplier = parameter.Multiplier.ToString(CultureInfo.InvariantCulture);
            Precision = parameter.Precision.ToString();
            _modbus = parameter;
            RecyclerItem = null;
        }

        /// <summary>
        /// Passes the whole parameter to the handler; RecyclerItem must be set first.
        /// </summary>
        public void EditParam()
        {
            // Only the parameter is passed, not this row, so the handler learns nothing about
            // Number or the display strings.
            RecyclerItem.OnClick(_modbus);
        }

        private ModbusParameter _modbus;

        /// <summary>
        /// Only constructors assign _modbus, and the text setters never touch it, so changing Name,
        /// Address or the other strings after construction leaves Modbus unchanged.
        /// </summary>
        public ModbusParameter Modbus => _modbus;

        /// <summary>
        /// A public field, so a handler can be attached after construction; that is the only way to
        /// make EditParam work on rows built without one.
        /// </summary>
        public IRecyclerItem RecyclerItem;
    }
}
