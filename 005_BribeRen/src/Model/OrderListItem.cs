/*
 * Maps one stored order row for SQLite, keeping its payload as JSON text in Vorgang that ToJson
 * parses on demand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace BribeRen.Model
{
    public class OrderListItem
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        /// <summary>
        /// The unique index makes inserting a second row with the same VorgangGuid fail.
        /// </summary>
        [Indexed(Name = "UniqueGuid", Order = 1, Unique = true)]
        public string VorgangGuid { get; set; }

        public string AenderungsDatum { get; set; }

        public string Vorgang { get; set; }

        public JObject ToJson()
        {
            // Throws if Vorgang is null, and the return conversion fails if the text is not a JSON
            // object.
            dynamic jsonData = JsonConvert.DeserializeObject(Vorgang);
            return jsonData;
        }
    }
}
