/*
 * Receives archive read progress as bytes read against a total byte count.
 */
namespace Registrator.DAL.Importer
{
    internal interface IZipDataImporterProgressor
    {
        void Report(long readBytes, long totalBytes);
    }
}
