/*
 * Wraps a ModbusReadFunction for a spinner and shows it as its numeric value.
 */
using Registrator.Core.Communication;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerModbusFunction
    {
        public ModbusReadFunction ModbusFunction;
        public string Name;

        public SpinnerModbusFunction(ModbusReadFunction modbusFunction)
        {
            ModbusFunction = modbusFunction;
            // Name is fixed at construction and does not follow later changes to ModbusFunction.
            Name = modbusFunction.ToString("D");
        }

        public override string ToString()
        {
            return ModbusFunction.ToString("D");
        }
    }
}
