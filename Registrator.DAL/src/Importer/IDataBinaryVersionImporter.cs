/*
 * Reads one IImportData from a BinaryReader, reporting progress through an IDataImporterProgressor
 * and taking a CancellationToken.
 */
using Jalmenex.Base;
using System.IO;
using System.Threading;

namespace Registrator.DAL.Importer
{
    internal interface IDataBinaryVersionImporter
    {
        Result<IImportData, DALError> Read(IDataImporterProgressor progress, BinaryReader binaryReader, CancellationToken token);
    }
}
