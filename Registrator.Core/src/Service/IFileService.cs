/*
 * Loads and saves file text, lists directories and files, and deletes a named file within a
 * directory, returning a success flag.
 */
using System.Collections.Generic;
using System.IO;

namespace Registrator.Core.Service {
    public interface IFileService {
        string Load(string fileName);
        void Save(string fileName, string content);
        IEnumerable<string> GetDirectories(string path);
        FileInfo[] GetFiles(string directoryName);
        bool DeleteFile(string fileName, string directoryName);
    }
}
