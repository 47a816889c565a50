/*
 * Maps a dictionary of JSON fields onto a new Category, adding a parent category id and an
 * additional-content flag to the page fields it inherits.
 */
using System.Collections.Generic;
using Util;

namespace BribeRen.Model
{
    public class Category : Page
    {
        public long ParentCategoryId { get; set; }

        public bool AdditionalContent { get; set; }

        public static Category Parse(Dictionary<string, dynamic> jsonDict)
        {
            var item = new Category()
            {
                Id = (long) jsonDict.GetOrDefault("id", 0),
                Title = jsonDict.GetOrDefault("title", string.Empty),
                NormalizedName = jsonDict.GetOrDefault("normalized_name", string.Empty),
                FileReference = jsonDict.GetOrDefault("file_reference", string.Empty),
                Tags = jsonDict.GetOrDefault("tags", string.Empty),
                ParentCategoryId = jsonDict.GetOrDefault("product_category_id", 0),
                AdditionalContent = jsonDict.GetOrDefault("additional_content", false),
            };
            return item;

        }
    }
}
