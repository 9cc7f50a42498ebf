
/*
 * Wraps an array of Modbus parameter descriptions. The parameterless constructor gives an empty
 * array rather than null, and Clone shares the same array instance.
 */
namespace Registrator.DAL.Importer
{
    class ModbusParametersData : IModbusParametersData
    {
        public ModbusParameterData[] Parameters { get; }

        public ModbusParametersData(ModbusParameterData[] parameters)
        {
            Parameters = parameters;
        }

        internal ModbusParametersData()
        {
            Parameters = new ModbusParameterData[0];
        }

        public object Clone() => new ModbusParametersData(Parameters);
    }
}
