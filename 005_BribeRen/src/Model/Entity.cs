/*
 * Base for the model types stored in SQLite under a long primary key Id. It also holds static
 * helpers. getEntity looks up an id across several tables. Parse<T> dispatches to the Parse method
 * of the concrete type, and ParseToEnumerable and ParseToList apply it to each dictionary in a
 * JSON list.
 */
using Newtonsoft.Json.Linq;
using SQLite;
using System.Collections.Generic;
using Util;

namespace BribeRen.Model
{
    public abstract class Entity
    {
        [PrimaryKey]
        public long Id { get; set; }

        [Ignore]
        public System.Type EntityType
        {
            get { return GetType(); }
        }

        /// <summary>The asset, category, product or item with the given id, or null.</summary>
        public static Entity getEntity(string id)
        {
            long key = id.ParseInt64OrDefault();
            // The tables are tried in the order Asset, Category, Product, Item, and the first
            // match wins. If the same key exists in two tables, the Asset or earlier type is
            // returned. The cast to Entity lets the ?? chain mix these types.
            return Database.GetEntityWithKey<Asset>(key) ?? Database.GetEntityWithKey<Category>(key)
                ?? (Entity)Database.GetEntityWithKey<Product>(key) ?? Database.GetEntityWithKey<Item>(key);
        }

        public static T Parse<T>(Dictionary<string, dynamic> jsonDict) where T : Entity
        {
            if(typeof(T) == typeof(Producer))
            {
                return Producer.Parse(jsonDict) as T;
            }
            else if(typeof(T) == typeof(Product))
            {
                return Product.Parse(jsonDict) as T;
            }
            else if (typeof(T) == typeof(Category))
            {
                return Category.Parse(jsonDict) as T;
            }
            else if (typeof(T) == typeof(Item))
            {
                return Item.Parse(jsonDict) as T;
            }
            else if (typeof(T) == typeof(Asset))
            {
                return Asset.Parse(jsonDict) as T;
            }
            else if (typeof(T) == typeof(Remark))
            {
                return Remark.Parse(jsonDict) as T;
            }

            // A type with no branch here, such as GeneralValue or Page, parses to null.
            return null;
        }

        public static IEnumerable<T> ParseToEnumerable<T>(dynamic jsonList) where T : Entity
        {
            // This runs lazily: each entity is parsed only when the caller reaches it.
            foreach (dynamic jsonEntity in Json.Enumerate<Dictionary<string, dynamic>>(jsonList))
            {
                yield return Parse<T>(jsonEntity);
            }
        }

        /// <summary>
        /// Unlike ParseToEnumerable, this parses the whole list at once.
        /// </summary>
        public static List<T> ParseToList<T>(dynamic jsonList) where T : Entity
        {
            List<T> list = new List<T>();
            foreach (dynamic entity in ParseToEnumerable<T>(jsonList))
            {
                list.Add(entity);
            }
            return list;
        }
    }
}
