using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;
using Util;
using BribeRen.Communication;
using BribeRen.UsageTracking;

namespace BribeRen.Model
{
    public static class Database
    {
        private static readonly Dictionary<string, GeneralValue.Key> bestellfixUpdateKeys = new Dictionary<string, GeneralValue.Key>
        {
            { Parsing.Bestellfix.articles, GeneralValue.Key.LastBestellfixUpdateArticles },
            { Parsing.Bestellfix.productFamilies, GeneralValue.Key.LastBestellfixUpdateProductFamilies },
            { Parsing.Bestellfix.productGroups, GeneralValue.Key.LastBestellfixUpdateProductGroups },
            { Parsing.Bestellfix.variants, GeneralValue.Key.LastBestellfixUpdateVariants },
            { Parsing.Bestellfix.ui, GeneralValue.Key.LastBestellfixUpdateUi },
            { Parsing.Bestellfix.valueLists, GeneralValue.Key.LastBestellfixUpdateValueLists },
            { Parsing.Bestellfix.colors, GeneralValue.Key.LastBestellfixUpdateColors },
            { Parsing.Bestellfix.colorShortNames, GeneralValue.Key.LastBestellfixUpdateColorShortNames },
            { Parsing.Bestellfix.surfaces, GeneralValue.Key.LastBestellfixUpdateSurfaces },
            { Parsing.Bestellfix.scripts, GeneralValue.Key.LastBestellfixUpdateScripts },
            { Parsing.Bestellfix.colorGroups, GeneralValue.Key.LastBestellfixUpdateColorGroups }
        };

        public static SQLiteConnection Connection { get; private set; }

        public static void Initialize()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Shared.Config.DatabaseFilePath));
            Connection = new SQLiteConnection(Shared.Config.DatabaseFilePath);
            Connection.CreateTable<GeneralValue>();
            Connection.CreateTable<Category>();
            Connection.CreateTable<Product>();
            Connection.CreateTable<Item>();
            Connection.CreateTable<Asset>();
            Connection.CreateTable<AssetMailList>();
            Connection.CreateTable<MailRecipient>();
            Connection.CreateTable<MailAttachment>();
            Connection.CreateTable<OrderListItem>();

            if (GetGeneralReferenceValue<string>(GeneralValue.Key.DatabaseVersion) == null)
            {
                SetGeneralValue(GeneralValue.Key.DatabaseVersion, "0.0.0.0");
            }
            DatabaseMigrationManager.initalizeMigrations();
            DatabaseMigrationManager.ExecuteMigrations();
            SetGeneralValue(GeneralValue.Key.DatabaseVersion, Shared.Config.Version);
        }

        /// <summary>Deletes all rows except the database version and the device id.</summary>
        public static void Clear()
        {
            WipeMediathek();
            WipeBestellfixOrders();
            Connection.DeleteAll<AssetMailList>();
            Connection.DeleteAll<MailRecipient>();
            Connection.DeleteAll<MailAttachment>();
            Connection.Table<GeneralValue>().Delete(value => value.Id != (long)GeneralValue.Key.DatabaseVersion && value.Id != (long)GeneralValue.Key.DeviceId);
        }

        public static void WipeMediathek()
        {
            Connection.DeleteAll<Category>();
            Connection.DeleteAll<Product>();
            Connection.DeleteAll<Item>();
            Connection.DeleteAll<Asset>();
            DeleteGeneralValue(GeneralValue.Key.LastUpdate);
            DeleteGeneralValue(GeneralValue.Key.WebTemplateVersion);
            DeleteGeneralValue(GeneralValue.Key.DynamicImpressumFileName);
            DeleteGeneralValue(GeneralValue.Key.DynamicPrivacyFileName);
            DeleteGeneralValue(GeneralValue.Key.DynamicTermsOfUseFileName);
        }

        public static void WipeBestellfixOrders()
        {
            Connection.DeleteAll<OrderListItem>();
        }

        public static void resetBestellfixUpdate()
        {
            DeleteGeneralValue(GeneralValue.Key.LastBestellfixUpdateRequest);
            foreach (GeneralValue.Key key in bestellfixUpdateKeys.Values)
            {
                DeleteGeneralValue(key);
            }
        }

        public static T? GetGeneralNullableValue<T>(GeneralValue.Key key) where T : struct
        {
            string value = GetGeneralReferenceValue<string>(key);
            if (value == null)
            {
                return null;
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static T GetGeneralReferenceValue<T>(GeneralValue.Key key) where T : class
        {
            GeneralValue generalValue = Connection.Find<GeneralValue>((long)key);
            return generalValue == null ? null : generalValue.Value as T;
        }

        /// <summary>Stores the value as culture-independent text (DateTime in the round-trip format); null deletes the key.</summary>
        public static void SetGeneralValue<T>(GeneralValue.Key key, T value)
        {
            if (value == null)
            {
                DeleteGeneralValue(key);
                return;
            }
            string text = value is DateTime ? ((DateTime)(object)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            Connection.InsertOrReplace(new GeneralValue { Id = (long)key, Value = text });
        }

        public static void DeleteGeneralValue(GeneralValue.Key key)
        {
            Connection.Delete<GeneralValue>((long)key);
        }

        public static void SetCurrentProducer(Producer producer)
        {
            if (producer == null)
            {
                DeleteCurrentProducer();
                return;
            }
            SetGeneralValue(GeneralValue.Key.ProducerId, producer.Id);
            SetGeneralValue(GeneralValue.Key.ProducerName, producer.Name);
            SetGeneralValue(GeneralValue.Key.ProducerEmail, producer.Email);
        }

        public static Producer GetCurrentProducer()
        {
            long? producerId = GetGeneralNullableValue<long>(GeneralValue.Key.ProducerId);
            if (producerId == null)
            {
                return null;
            }
            return new Producer
            {
                Id = producerId.Value,
                Name = GetGeneralReferenceValue<string>(GeneralValue.Key.ProducerName),
                Email = GetGeneralReferenceValue<string>(GeneralValue.Key.ProducerEmail)
            };
        }

        public static void DeleteCurrentProducer()
        {
            DeleteGeneralValue(GeneralValue.Key.ProducerId);
            DeleteGeneralValue(GeneralValue.Key.ProducerName);
            DeleteGeneralValue(GeneralValue.Key.ProducerEmail);
        }

        /// <summary>Inserts or replaces the entity; a new autoincrement id is written back into it.</summary>
        public static void AddEntity<T>(T entity) where T : new()
        {
            Connection.InsertOrReplace(entity);
        }

        public static void DeleteEntityWithId<T>(int? id) where T : new()
        {
            Connection.Delete<T>(id);
        }

        public static void DeleteEntity(long id, Type entityType)
        {
            Connection.Delete(id, Connection.GetMapping(entityType));
        }

        public static void DeleteEntities(List<Asset> assets)
        {
            assets.ForEach(asset => Connection.Delete(asset));
        }

        public static List<T> GetEntities<T>() where T : new()
        {
            return Connection.Table<T>().ToList();
        }

        public static T GetEntityWithKey<T>(long key) where T : new()
        {
            return Connection.Find<T>(key);
        }

        /// <summary>All rows, read from the database one by one while enumerating.</summary>
        public static IEnumerable<T> GetEntitiesInBatches<T>() where T : new()
        {
            return Connection.Table<T>().Deferred();
        }

        public static IEnumerable<T> FindMailListDetailsByAssetMailListId<T>(int? assetMailListId) where T : MailListDetail, new()
        {
            return Connection.Table<T>().Where(detail => detail.AssetMailListId == assetMailListId).ToList();
        }

        public static void DeleteAssetMailList(AssetMailList assetMailList)
        {
            Connection.Table<MailRecipient>().Delete(recipient => recipient.AssetMailListId == assetMailList.Id);
            Connection.Table<MailAttachment>().Delete(attachment => attachment.AssetMailListId == assetMailList.Id);
            Connection.Delete(assetMailList);
        }

        public static void TrackShow(Entity entity)
        {
            string eventName = entity is Asset ? "Show_Asset" : entity is Category ? "Show_Product_Category" : entity is Product ? "Show_Product" : "Show_Item";
            UsageTracker.Provider.Track(eventName, new Dictionary<string, string> { { "id", entity.Id.ToString(CultureInfo.InvariantCulture) } });
        }

        /// <summary>The category, product or item whose file (relative to the html folder) the file URL points at, or null.</summary>
        public static Page FindPageWithUrl(string navigatedUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(navigatedUrl, UriKind.Absolute, out uri) || !uri.IsFile)
            {
                return null;
            }
            string navigatedPath = Path.GetFullPath(uri.LocalPath);
            return Enumerable.Concat<Page>(Connection.Table<Category>(), Connection.Table<Product>()).Concat(Connection.Table<Item>())
                .FirstOrDefault(page => !string.IsNullOrEmpty(page.FileReference)
                    && string.Equals(Path.GetFullPath(Path.Combine(Shared.Config.HtmlFolderPath, page.FileReference)), navigatedPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Stores the "data" of an update response and queues its files; its LastUpdate (local time) and web template version, and clears the mandatory-update mark, once the update's downloads are done.</summary>
        public static void UpdateDataWithUpdateResultValues(Dictionary<string, object> data, bool wipe)
        {
            if (wipe)
            {
                WipeMediathek();
            }
            Connection.RunInTransaction(() =>
            {
                Entity.ParseToList<Asset>(data.GetOrDefault(Parsing.Asset)).ForEach(asset => Connection.InsertOrReplace(asset));
                foreach (Dictionary<string, object> page in Json.Enumerate<Dictionary<string, object>>(data.GetOrDefault("page")))
                {
                    switch (Convert.ToString(page.GetOrDefault(Parsing.Type)).Replace("_", "").ToLowerInvariant())
                    {
                        case "productcategory": Connection.InsertOrReplace(Category.Parse(page)); break;
                        case "product": Connection.InsertOrReplace(Product.Parse(page)); break;
                        case "item": Connection.InsertOrReplace(Item.Parse(page)); break;
                    }
                }
            });

            JObject remarks = data.GetOrDefault(Parsing.Remarks) as JObject;
            Session.RemarksNew = Entity.ParseToList<Remark>(remarks == null ? null : remarks[Parsing.New]);
            Session.RemarksChanged = Entity.ParseToList<Remark>(remarks == null ? null : remarks[Parsing.Changed]);

            Communicator.AddUpdateFilesToFileDownloadList(data);
            string webTemplateVersion = Communicator.AddWebTemplateToDownloadListIfNeeded(data);
            JToken updateDate = data.GetOrDefault(Parsing.Update) as JToken;
            DateTime lastUpdate = (updateDate == null ? null : updateDate.ToObject<DateTime?>())?.ToLocalTime() ?? DateTime.Now;
            Session.ActionToPerformAfterUpdateFilesDownload = () =>
            {
                if (webTemplateVersion != null)
                {
                    SetGeneralValue(GeneralValue.Key.WebTemplateVersion, webTemplateVersion);
                }
                SetGeneralValue(GeneralValue.Key.LastUpdate, lastUpdate);
                DeleteGeneralValue(GeneralValue.Key.MandatoryUpdateAvailableSince);
                Session.UpdateAvailable = false;
            };
        }

        public static int getProductsWithGuidCount()
        {
            return Connection.Table<Product>().Count(product => product.Guid != null && product.Guid != "");
        }

        /// <summary>Sets the Guid of the stored products with the given ids; products not stored yet are inserted.</summary>
        public static void InsertDatabaseProducts(List<Dictionary<string, object>> products)
        {
            Connection.RunInTransaction(() => products.ForEach(values =>
            {
                Product product = Product.Parse(values);
                Product storedProduct = Connection.Find<Product>(product.Id);
                if (storedProduct != null)
                {
                    storedProduct.Guid = product.Guid;
                }
                Connection.InsertOrReplace(storedProduct ?? product);
            }));
        }

        public static Dictionary<string, DateTime> GetLastUpdateBestellfixLookup()
        {
            var lookup = new Dictionary<string, DateTime>();
            foreach (var module in bestellfixUpdateKeys)
            {
                DateTime? lastUpdate = GetGeneralNullableValue<DateTime>(module.Value);
                if (lastUpdate.HasValue)
                {
                    lookup.Add(module.Key, lastUpdate.Value);
                }
            }
            return lookup;
        }

        public static void SetLastUpdateBestellfix(Dictionary<string, DateTime> lastUpdatesByModule)
        {
            foreach (var module in lastUpdatesByModule)
            {
                SetGeneralValue(bestellfixUpdateKeys[module.Key], module.Value);
            }
        }

        /// <summary>The latest module timestamp; without any, DateTime(0) of Kind Local, which ToLocalTime leaves at 0.</summary>
        public static DateTime GetLastUpdateBestellfix()
        {
            var lookup = GetLastUpdateBestellfixLookup();
            return lookup.Count > 0 ? lookup.Values.Max() : new DateTime(0, DateTimeKind.Local);
        }

        public static bool isBestellfixUpdatePresent()
        {
            return GetLastUpdateBestellfixLookup().Count > 0;
        }

        public static bool OrderListItemExistByGuid<T>(string vorgangGuid) where T : OrderListItem, new()
        {
            return Connection.Table<T>().Count(item => item.VorgangGuid == vorgangGuid) > 0;
        }

        /// <summary>Inserts the item or replaces the one with the same VorgangGuid.</summary>
        public static bool insertOrReplaceOrderListItem(OrderListItem orderListItem)
        {
            return Connection.InsertOrReplace(orderListItem) > 0;
        }

        /// <summary>False if an item with the same VorgangGuid exists.</summary>
        public static bool insertOrderListItem(OrderListItem orderListItem)
        {
            try
            {
                return Connection.Insert(orderListItem) > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DeleteOrderListItem<T>(string vorgangGuid) where T : OrderListItem, new()
        {
            return Connection.Table<T>().Delete(item => item.VorgangGuid == vorgangGuid) > 0;
        }

        public static IEnumerable<T> GetOrderListItemsSorted<T>() where T : OrderListItem, new()
        {
            return Connection.Table<T>().OrderBy(item => item.AenderungsDatum).ToList();
        }
    }
}
