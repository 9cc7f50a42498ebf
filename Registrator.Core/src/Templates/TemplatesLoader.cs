/*
 * Reads a template index through the content service and, at construction, loads every listed
 * template file into a dictionary keyed by template code; later lookups by code are served from
 * memory.
 */
using Newtonsoft.Json;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Service;
using Registrator.Core.Templates;
using System.Collections.Generic;

namespace Registrator.Core.Templates
{
    public class TemplatesLoader
    {
        private IEnumerable<TemplateInfo> supportedTemplates;

        private Dictionary<string, Template> templates = new Dictionary<string, Template>();

        private IContentService _fileLoader;

        private string _nameOfTemplates;

        public TemplatesLoader(IContentService fileLoader, string nameOfTemplates)
        {
            _fileLoader = fileLoader;
            _nameOfTemplates = nameOfTemplates;
            supportedTemplates = _LoadSupportedTemplates();
            foreach (var supportedTemplate in supportedTemplates)
            {
                string index = supportedTemplate.Code;
                // Add throws on a repeated code, so an index listing the same code twice makes
                // construction fail.
                templates.Add(index, _LoadTemplate(supportedTemplate));
            }
        }

        public Template LoadTemplate(TemplateInfo templateInfo)
        {
            // An unknown code throws KeyNotFoundException rather than returning null.
            return templates[templateInfo.Code];
        }

        public Template LoadTemplate(string code)
        {
            return templates[code];
        }

        public IEnumerable<TemplateInfo> LoadSupportedTemplates()
        {
            return supportedTemplates;
        }

        private IEnumerable<TemplateInfo> _LoadSupportedTemplates()
        {
            return JsonConvert.DeserializeObject<TemplateInfo[]>(_fileLoader.Load(_nameOfTemplates));
        }

        /// <summary>
        /// Reads and parses the file again on every call, bypassing the dictionary filled by the
        /// constructor.
        /// </summary>
        public Template _LoadTemplate(TemplateInfo templateInfo)
        {
            return JsonConvert.DeserializeObject<Template>(_fileLoader.Load(templateInfo.FileName));
        }
    }
}
