/*
 * Wraps an ExtendedTemplateInfo for a spinner, which shows the template's device name for ru-RU.
 */
using Registrator.Core.Models;
using Registrator.Core.Models.TemplateModels;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerExtendedTemplateInfo
    {
        public ExtendedTemplateInfo ExtendedTemplate;

        public SpinnerExtendedTemplateInfo(ExtendedTemplateInfo extendedTemplate)
        {
            ExtendedTemplate = extendedTemplate;
        }

        public override string ToString()
        {
            return ExtendedTemplate.DeviceName["ru-RU"];
        }
        public override bool Equals(object obj)
        {
            // Compares the wrapped templates with ==; an obj that is not a
            // SpinnerExtendedTemplateInfo is compared as null.
            return ExtendedTemplate == (obj as SpinnerExtendedTemplateInfo)?.ExtendedTemplate;
        }
    }
}
