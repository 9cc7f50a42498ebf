/*
 * Holds a folder path given at construction, stored in a private field.
 */
namespace Registrator.Core.Service
{
    public class FileContentLoader
    {
        private string _folderPath;

        public FileContentLoader(string folderPath)
        {
            _folderPath = folderPath;
        }
    }
}
