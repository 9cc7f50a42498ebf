/*
 * Loads content by file name and returns it as a string.
 */
namespace Registrator.Core.Service {
    public interface IContentService {
        string Load(string fileName);

    }
}
