/*
 * A file as a name plus string content, the form used by zip export and ReadFileData.
 */
namespace Registrator.DAL.Models
{
    public interface IFileData
    {
        string Name { get; }

        string Content { get; }
    }
}
