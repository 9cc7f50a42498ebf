/*
 * Marks file data as a user template, handing its name and content to the FileData constructor
 * with no state of its own.
 */
using Registrator.DAL.Models;

namespace Registrator.DAL.Sync {
	public class UserTemplateData : FileData, IUserTemplateData, IFileData {
		public UserTemplateData(string name, string content) : base(name, content) {
		}
	}
}
