/*
 * Holds a file's name and its text content.
 */
namespace Registrator.DAL.Models
{
	public class FileData : IFileData
	{
		public string Name { get; }
		public string Content { get; }
		public FileData(string name, string content)
		{
			Name = name;
			Content = content;
		}
	}
}
