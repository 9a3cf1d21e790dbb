/*
 * Holds one project record that Newtonsoft.Json reads and writes, with each property bound to a
 * snake_case key by its JsonProperty attribute. FirstRunSet is derived from RunSet and left out of
 * serialization.
 */
using Newtonsoft.Json;

namespace SelsaVex.Models
{
    internal class CoveProject
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("created_by_id")] public int CreatedById { get; set; }
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("si_units")] public bool SiUnits { get; set; }
        [JsonProperty("business_id")] public int BusinessId { get; set; }
        [JsonProperty("eui")] public double? Eui { get; set; }
        [JsonProperty("cbecs_eui")] public double? CbecsEui { get; set; }
        [JsonProperty("read_only")] public bool ReadOnly { get; set; }
        [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }
        [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Null when the run set is empty, or null (an explicit JSON null).
        /// </summary>
        [JsonIgnore] public string FirstRunSet => RunSet?.Count > 0 ? RunSet[0] : null;
        /// <summary>
        /// Starts as an empty list, so JSON without a run_set key leaves it empty rather than null.
        /// </summary>
        [JsonProperty("run_set")] public List<string> RunSet { get; set; } = new List<string>();
    }
}
