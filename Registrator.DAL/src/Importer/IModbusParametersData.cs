/*
 * Cloneable import result that holds an array of ModbusParameterData.
 */
using System;

namespace Registrator.DAL.Importer
{
    public interface IModbusParametersData: IBaseImportData, ICloneable
    {
        ModbusParameterData[] Parameters { get; }
    }
}
