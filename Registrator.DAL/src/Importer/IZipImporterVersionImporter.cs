/*
 * Reads IImportDataEx from an archive stream, given an import type, a password, an isBinImportData
 * flag, a zip progressor and a cancellation token.
 */
using Jalmenex.Base;
using System.IO;
using System.Threading;

namespace Registrator.DAL.Importer
{
    interface IZipImporterVersionImporter
    {
        Result<IImportDataEx, DALError> Read(IZipDataImporterProgressor progress, Stream stream, ImportType importType, string password, bool isBinImportData, CancellationToken token);
    }
}
