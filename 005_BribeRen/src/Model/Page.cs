/*
 * Abstract base for stored page entities, adding a title, normalized name, tags and file reference
 * to Entity.
 */
using Newtonsoft.Json.Linq;

namespace BribeRen.Model
{
    public abstract class Page : Entity
    {
        public string Title { get; set; }
        public string NormalizedName { get; set; }
        public string Tags { get; set; }
        public string FileReference { get; set; }
    }
}
