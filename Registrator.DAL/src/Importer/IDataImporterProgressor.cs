/*
 * Receives progress from binary data importers as a count named bytes.
 */
namespace Registrator.DAL.Importer
{
    internal interface IDataImporterProgressor
    {
        void Report(long bytes);
    }
}
