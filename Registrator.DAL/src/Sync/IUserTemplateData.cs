using Registrator.DAL.Models;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Пользовательский шаблон для экспорта: имя (полный код шаблона) и содержимое.
    /// </summary>
    public interface IUserTemplateData : IFileData
    {
    }
}
