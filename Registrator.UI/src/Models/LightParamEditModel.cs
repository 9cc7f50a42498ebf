/*
 * Bundles a ModuleEditModel, two edit flags and an optional ModbusParameter into one argument
 * object with public, mutable fields.
 */
using Registrator.Core.Communication;

namespace Registrator.UI.Models
{
    public class LightParamEditModel
    {
        public LightParamEditModel(ModuleEditModel moduleModel, bool isEdit, bool isTemplateEdit, ModbusParameter modbusParameter)
        {
            ModuleModel = moduleModel;
            ModbusParameter = modbusParameter;
            IsEdit = isEdit;
            IsTemplateEdit = isTemplateEdit;
        }

        /// <summary>
        /// Without a parameter, ModbusParameter is null, so readers must check it before use.
        /// </summary>
        public LightParamEditModel(ModuleEditModel moduleModel, bool isEdit, bool isTemplateEdit)
        {
            ModuleModel = moduleModel;
            ModbusParameter = null;
            IsEdit = isEdit;
            IsTemplateEdit = isTemplateEdit;
        }

        public ModuleEditModel ModuleModel;

        public ModbusParameter ModbusParameter;

        public bool IsEdit;
        public bool IsTemplateEdit;
    }
}
