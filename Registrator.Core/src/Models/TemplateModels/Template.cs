/*
 * Template file contents: parameters and categories, starting empty so a file that omits either
 * key still yields non-null collections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Registrator.Core.Models.TemplateModels
{
    public class Template
    {
        [JsonProperty("parameters")]
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        [JsonProperty("categories")]
        public ParameterCategory[] ParameterCategories { get; set; } = new ParameterCategory[0];
    }
}
