/*
 * Values equal the Modbus function codes for reading holding (3) and input (4) registers.
 */
namespace Registrator.UI.ViewModels
{
    public enum UiModbusFunction
    {
        ReadHoldingRegisters = 3,
        ReadInputRegisters = 4
    }
}
