namespace Registrator.Core.Communication
{

  /// <summary>
 /// Функции чтения Modbus-устройств.
/// </summary>
  public enum ModbusReadFunction
  {
    /// <summary>
    /// Each value equals its Modbus function code: 3 reads holding registers and 4 reads input
    /// registers. Casting to a byte therefore gives the wire code directly.
    /// </summary>
    None = 0,
    ReadHoldingRegisters = 3,
    ReadInputRegisters = 4,
  }
}
