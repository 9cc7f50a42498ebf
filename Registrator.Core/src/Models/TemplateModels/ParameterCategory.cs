/*
 * One parameter category as read from template JSON under the keys id, name and tag; Name is a
 * dictionary of strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Registrator.Core.Models.TemplateModels
{
    public class ParameterCategory
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public Dictionary<string, string> Name { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }
    }
}
