/*
 * Maps a dictionary of JSON fields onto a new Item, adding a parent item id to the page fields it
 * inherits.
 */
using System.Collections.Generic;
using Util;

namespace BribeRen.Model
{
    public class Item : Page
    {
        public long ParentItemId { get; set; }

        public static Item Parse(Dictionary<string, dynamic> jsonDict)
        {
            var item = new Item()
            {
                Id = (long) jsonDict.GetOrDefault("id", 0),
                Title = jsonDict.GetOrDefault("title", string.Empty),
                NormalizedName = jsonDict.GetOrDefault("normalized_name", string.Empty),
                FileReference = jsonDict.GetOrDefault("file_reference", string.Empty),
                Tags = jsonDict.GetOrDefault("tags", string.Empty),
                ParentItemId = jsonDict.GetOrDefault("item_id", 0),
            };
            return item;

        }

    }


}
