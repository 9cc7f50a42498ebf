/*
 * Values 6 and 16 are the standard Modbus write-register function codes.
 */
namespace Registrator.Core.Communication
{
  public enum ModbusWriteFunction
  {
    None = 0,
    WriteSingleHoldingRegisters = 6,
    WriteMultipleHoldingRegisters = 16,
  }
}
