/*
 * Adds an Id, serialized as "id", to the add-device form for editing a device.
 */
using Newtonsoft.Json;
using Registrator.Core.Templates;

namespace Registrator.Core.Models.Managment
{
    public class EditDeviceForm : AddDeviceForm
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Hiding adds the "template_code" JSON name; the value still lives in the base property.
        /// </summary>
        [JsonProperty("template_code")]
        public new TemplateCode TemplateCode
        {
            get { return base.TemplateCode; }
            set { base.TemplateCode = value; }
        }

        public EditDeviceForm(int id)
        {
            Id = id;
        }
    }
}
