using System.IO;
using System.Reflection;

namespace Registrator.Core.Service
{
    /// <summary>
    /// Считывает содержимое уже скомпилированных ресурсов приложения
    /// </summary>
    public class ResourceContentService : IContentService
    {
        private string _assemblyName;

        public ResourceContentService(string assemblyName)
        {
            _assemblyName = assemblyName;
        }

        /// <summary>
        /// Считывает содержимое из скомпилированного ресурса приложения
        /// </summary>
        /// <param name="fileName">Например: deffile.defaultsettings.json</param>
        public string Load(string fileName)
        {
            // A name that matches no resource gives a null stream, and the StreamReader
            // constructor then throws ArgumentNullException.
            Stream stream = typeof(ResourceContentService).GetTypeInfo().Assembly.GetManifestResourceStream(_assemblyName + "." + fileName);

            var fileContent = string.Empty;

            using (var reader = new StreamReader(stream))
            {
                fileContent = reader.ReadToEnd();
            }
            return fileContent;
        }
    }
}
