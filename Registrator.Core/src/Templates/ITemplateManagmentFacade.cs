using Jalmenex.Base;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.TemplateModels;
using System.Collections.Generic;
using static Registrator.Core.Communication.IModbusProvider;

namespace Registrator.Core.Templates {
    /// <summary>
    /// Фасад управления шаблонами.
    /// </summary>
    public interface ITemplateManagmentFacade {
        /// <summary>
        /// Получить шаблоны по типу устройства.
        /// </summary>
        IEnumerable<ExtendedTemplateInfo> GetTemplates(DeviceFilter deviceFilter);

        /// <summary>
        /// Получить шаблон по коду.
        /// </summary>
        ExtendedTemplateInfo GetTemplateInfo(TemplateCode code);

        /// <summary>
        /// Загрузить шаблон.
        /// </summary>
        Result<Template> LoadTemplate(string code, bool fromFile = false);

        /// <summary>
        /// Загрузить шаблон.
        /// </summary>
        internal Result<Template> LoadFullTemplate(TemplateCode code);

        /// <summary>
        /// Копирование шаблона.
        /// </summary>
        Result<TemplateCode> CopyTemplate(string code);

        /// <summary>
        /// Добавить выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> AddParameter(string code, ModbusParameter param);

        /// <summary>
        /// Добавить выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> AddParameter(string code, Parameter param);


        /// <summary>
        /// Добавить выходные параметры.
        /// </summary>        
        Result<bool, ManagmentParamCode> AddParameters(string code, List<Parameter> parameters);

        /// <summary>
        /// Удалить выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> DeleteParameter(string code, ModbusParameter param);

        /// <summary>
        /// Удалить выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> DeleteParameter(string code, Parameter param);

        /// <summary>
        /// Редактировать выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> EditParameter(string code, ModbusParameter param);

        /// <summary>
        /// Редактировать выходной параметр.
        /// </summary>
        Result<bool, ManagmentParamCode> EditParameter(string code, Parameter param);

        /// <summary>
        /// Получить все шаблоны девайсов
        /// </summary>
        Result<IReadOnlyCollection<(TemplateCode Code, Template Template)>> GetAllDevicesTemplates();

        /// <summary>
        /// Импортировать шаблоны устройств
        /// </summary>
        Result<bool> ImportDevicesTemplates(IReadOnlyCollection<(TemplateCode code, Template template)> templates);

        /// <summary>
        /// Код временного шаблона
        /// </summary>
        TemplateCode TempCode { get; }

        /// <summary>
        /// Проверка кода временного шаблона
        /// </summary>
        bool IsNewTemplateCode { get; }

        /// <summary>
        /// Создать временный шаблон
        /// </summary>
        TemplateCode CreateTempUserTemplate();

        /// <summary>
        /// Создать временный шаблон с кодом
        /// </summary>
        /// <param name="code">код шаблона</param>
        TemplateCode CreateTempUserTemplate(string code);

        /// <summary>
        /// Удалить временный шаблон
        /// </summary>
        void DeleteTempUserTemplate(TemplateCode code);

        /// <summary>
        /// Resets the temporary user template. See `TempCode` and `CreateTempUserTemplate`.
        /// </summary>
        void ResetTempUserTemplate();
    }
}
