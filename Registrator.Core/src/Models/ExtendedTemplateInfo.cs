/*
 * Copies a template description and adds whether it may be edited.
 */
using Registrator.Core.Models.TemplateModels;

namespace Registrator.Core.Models
{
    public class ExtendedTemplateInfo : TemplateInfo
    {
        public bool IsEditable { get; }

        /// <summary>
        /// Only the listed members are copied; a member later added to TemplateInfo stays at its
        /// default here unless copied too.
        /// </summary>
        public ExtendedTemplateInfo(TemplateInfo template, bool isEditable) : base()
        {
            DeviceName = template.DeviceName;
            Code = template.Code;
            Description = template.Description;
            FileName = template.FileName;
            IsEditable = isEditable;
            Type = template.Type;
            SupportedProtocols = template.SupportedProtocols;
        }
    }
}
