/*
 * Reads ISettingsData from a path with a password, returning Result<ISettingsData, DALError>.
 */
using Jalmenex.Base;
using Registrator.DAL.Sync;

namespace Registrator.DAL.Importer
{
    public interface ISettingsImporter
    {
        Result<ISettingsData, DALError> Read(string path, string password);
    }
}
