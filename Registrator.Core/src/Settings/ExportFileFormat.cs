/*
 * Chooses the export file format; All is 0, so it is the default value.
 */
namespace Registrator.Core.Settings {
    public enum ExportFileFormat {
        All,
        Csv
    }
}
