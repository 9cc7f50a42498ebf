/*
 * Modbus parameter importer whose GetPos maps an Error<ErrorEnum> to an int array.
 */
using Jalmenex.Base;

namespace Registrator.DAL.Importer
{
    internal interface IModbusParametersImporter : IImporter<IModbusParametersData>
    {
        int[] GetPos<ErrorEnum>(Error<ErrorEnum> error);
    }
}
