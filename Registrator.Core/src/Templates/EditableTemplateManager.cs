using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Service;
using Registrator.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Registrator.Core.Templates
{
    //Класс отвечающий за шаблоны которые могут быть добалены, редактированны и удаленны пользователем
    public class EditableTemplateManager
    {
        private IFileService _fileService;
        /// <summary>
        /// The cache is a plain list searched linearly by FullCode; entries are looked up, replaced
        /// and removed only under _locker.
        /// </summary>
        private List<KeyValuePair<TemplateCode, Template>> TemplatesCache = new List<KeyValuePair<TemplateCode, Template>>();
        private object _locker = new object();


        public EditableTemplateManager(IFileService fileService)
        {
            _fileService = fileService;

            //Создание кэша используемых используемых шаблонов для быстрой работы
            foreach (var guid in GetAllUids())
            {
                // Every stored template is read at construction, so one unparsable file name or
                // JSON file makes the constructor throw.
                TemplatesCache.Add(new KeyValuePair<TemplateCode, Template>(guid, LoadTemplate(guid)));

            }
        }

        /// <summary>
        /// Загрузка шаблона из страндартного хранилища
        /// </summary>
        /// <param name="fullCode">Код устройства</param>
        /// <returns>Загруженый шаблон </returns>
        public Template LoadTemplate(string fullCode)
        {
            //Проверяем не содержит ли кэш запрашиваемого шаблона
            var cachedTemplate = LoadFromCache(TemplateCode.Parse(fullCode));
            // A cache hit returns the same instance each time, so callers that mutate it change
            // the cached copy too.
            if (cachedTemplate.Item1)
                return cachedTemplate.Item2;

            // A miss is read from the file service but not added to the cache, so the next call
            // reads the file again.
            return JsonConvert.DeserializeObject<Template>(_fileService.Load(fullCode));
        }

        /// <summary>
        /// Загрузка шаблона из страндартного хранилища
        /// </summary>
        /// <param name="templateCode">Код устройства</param>
        /// <returns>Загруженый шаблон </returns>
        public Template LoadTemplate(TemplateCode templateCode)
        {
            //Проверяем не содержит ли кэш запрашиваемого шаблона
            var cachedTemplate = LoadFromCache(templateCode);
            if (cachedTemplate.Item1)
                return cachedTemplate.Item2;

            try
            {
                return JsonConvert.DeserializeObject<Template>(_fileService.Load(templateCode.FullCode));

            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace; the catch adds
                // nothing else.
                throw;
            }
        }

        public void RemoveAll()
        {
            try
            {
                // Files are listed and deleted under "/" here, while other methods use "", and the
                // cache is cleared first, so cached templates do not outlive this call.
                lock (_locker)
                {
                    TemplatesCache.Clear();
                }
                var all = _fileService.GetFiles("/");

                foreach (var file in all)
                {
                    _fileService.DeleteFile(file.Name, "/");
                }
            }
            catch (Exception)
            {
            }
        }

        //Загрузка шаблона из кэша, в случае если шаблон не был найден - возвращяет null

        private (bool, Template) LoadFromCache(TemplateCode code)
        {
            lock (this._locker)
            {
                var cachedTemplate = TemplatesCache.FirstOrDefault(x => x.Key.FullCode == code.FullCode);
                // A missing code yields a default pair whose Value is null, so the flag is false;
                // a cached null template also reads as not found.
                return (cachedTemplate.Value != null, cachedTemplate.Value);
            }

        }
        //Изменение шаблона в кэше шаблонов - в случае если кэш не содержал шаблона - добавляет этот шаблон в кэш
        private (bool, Template) EditTemplateCache(TemplateCode code, Template editedTemplate)
        {
            lock (_locker)
            {
                var existingTemplate = TemplatesCache.FirstOrDefault(x => x.Key.FullCode == code.FullCode);

                //Заменям шаблон на обновленный 
                if (existingTemplate.Value != null)
                {
                    // Remove then Add moves the entry to the end of the list, so cache order
                    // follows edit order.
                    TemplatesCache.Remove(existingTemplate);
                    TemplatesCache.Add(new KeyValuePair<TemplateCode, Template>(code, editedTemplate));
                }
                //Добавляем шаблон в кэш  
                else
                {
                    TemplatesCache.Add(new KeyValuePair<TemplateCode, Template>(code, editedTemplate));
                }
                // Returns the template that was replaced, or (false, null) when the code was new.
                return (existingTemplate.Value != null, existingTemplate.Value);
            }

        }
        //Удаляем шаблон из кэша
        private void DeleteTemplateCache(TemplateCode code)
        {
            lock (_locker)
            {
                var existingTemplate = TemplatesCache.FirstOrDefault(x => x.Key.FullCode == code.FullCode);

                //Удаляем найденный шаблон
                if (existingTemplate.Value != null)
                {
                    TemplatesCache.Remove(existingTemplate);
                }
            }
        }


        public bool Delete(TemplateCode code)
        {
            // The cache entry is removed before the file, so it is gone even when the file
            // deletion fails.
            DeleteTemplateCache(code);
            return _fileService.DeleteFile(code.FullCode, "");
        }
        public TemplateCode Add(string deviceCode, Template template)
        {
            // The "user" suffix on the generated id keeps user templates apart by code; each call
            // makes a new code even for an identical template.
            var templateUid = (Db.GenerateId()).ToString() + "user";
            var templateCode = new TemplateCode(deviceCode, templateUid);
            // The cache is updated before saving, so a failed save leaves the cache holding a
            // template with no file.
            EditTemplateCache(templateCode, template);
            _fileService.Save(templateCode.FullCode, JsonConvert.SerializeObject(template));
            return templateCode;
        }

        public void Add(TemplateCode code, Template template)
        {
            EditTemplateCache(code, template);
            _fileService.Save(code.FullCode, JsonConvert.SerializeObject(template));
        }
        public void EditTemplate(string uid, Template template)
        {
            EditTemplateCache(TemplateCode.Parse(uid), template);

            // The file is keyed by uid as passed, while the cache uses the parsed code's FullCode;
            // these match only if Parse keeps the string unchanged.
            _fileService.Save(uid, JsonConvert.SerializeObject(template));
        }


        public IEnumerable<TemplateCode> GetAllUids()
        {
            // Lazy: the file listing and parsing run each time the result is enumerated.
            return _fileService.GetFiles("").Select(x => x.Name).Select(x => TemplateCode.Parse(x));
        }
    }
}
