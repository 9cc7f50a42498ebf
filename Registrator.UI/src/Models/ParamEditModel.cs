/*
 * Bundles what a parameter editor needs: the owning module's edit context, the parameter itself,
 * and flags for editing an existing item and for editing inside a template.
 */
using Registrator.Core.Communication;

namespace Registrator.UI.Models
{
    public class ParamEditModel
    {
        public ModuleEditModel ModuleModel;
        public ModbusParameter ModbusParameter;
        public bool IsEdit;
        public bool IsTemplateEdit;

        public ParamEditModel(ModuleEditModel moduleModel, bool isEdit, bool isTemplateEdit, ModbusParameter modbusParameter)
        {
            ModuleModel = moduleModel;
            ModbusParameter = modbusParameter;
            IsEdit = isEdit;
            IsTemplateEdit = isTemplateEdit;
        }

        /// <summary>
        /// Variant without a parameter; ModbusParameter stays null, and callers must allow for
        /// that.
        /// </summary>
        public ParamEditModel(ModuleEditModel moduleModel, bool isEdit, bool isTemplateEdit)
        {
            ModuleModel = moduleModel;
            ModbusParameter = null;
            IsEdit = isEdit;
            IsTemplateEdit = isTemplateEdit;
        }
    }
}
