/*
 * Holds a project record exchanged as JSON, with snake_case keys mapped onto fields and
 * properties, plus display helpers that are not serialized.
 */
using Newtonsoft.Json;

using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace SelsaVex.Models
{
    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty are read or written, so the
    /// private backing fields and string helpers stay out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class Project
    {
        [JsonIgnore]
        private int id;

        [JsonProperty("id")]
        public int Id
        {
            get => id;
            set => id = value;
        }
        [JsonProperty("name")]
        public string Name { get => name; set => name = value; }
        [JsonProperty("number")]
        public string Number { get => number; set => number = value; }
        /// <summary>
        /// Keeps false when the JSON omits the key.
        /// </summary>
        [JsonProperty("si_units")]
        public bool SiUnits = false;
        [JsonProperty("created_by_id")]
        public int CreatedById;
        [JsonProperty("business_id")]
        public int BusinessId;
        [JsonProperty("building_types")]
        public List<string> BuildingTypes = new List<string>();
        /// <summary>
        /// Formatted with the current culture's default date format.
        /// </summary>
        [JsonIgnore]
        public string CreatedAtString => CreatedAt.ToString();
        [JsonIgnore]
        public string UpdatedAtString => UpdatedAt.ToString();
        [JsonProperty("eui")]
        public double? Eui;
        [JsonProperty("cbecs_eui")]
        public double? CbecsEui;
        /// <summary>
        /// Empty string when the run set has no entries, so callers need no count check.
        /// </summary>
        [JsonIgnore]
        public string FirstRunSet => RunSet.Count > 0 ? RunSet[0] : "";
        [JsonProperty("read_only")]
        public bool ReadOnly = false;
        [JsonIgnore]
        private string name = "";
        [JsonIgnore]
        private string number = "";
        [JsonProperty("created_at")]
        public DateTime CreatedAt;
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;
        [JsonProperty("run_set")]
        public List<string> RunSet = new List<string>();
    }
}
