/*
 * Holds a company's identity, localized full and short names, and its logo and banner values,
 * mapped to JSON by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace itoken.Model
{
    public class Company
    {
        /// <summary>
        /// The explicit JSON name matches the property name; the other properties use their C#
        /// names by default.
        /// </summary>
        [JsonProperty("id")]
        public long id { get; set; }
        public string name { get; set; }
        public string name_ZH_TW { get; set; }
        public string name_ZH_CN { get; set; }
        public string shortname { get; set; }
        public string shortname_ZH_TW { get; set; }
        public string shortname_ZH_CN { get; set; }
        public string logo { get; set; }
        public string banner { get; set; }
    }
}
