using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BribeRen;
using BribeRen.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestProgram.Start();
        }

        [Fact]
        public void StartCreatesTheSchemaAndRecordsTheVersion()
        {
            Assert.Equal("Prinotor App 2.0", new DirectoryInfo(Shared.Config.UserFolderPath).Name);
            Assert.True(File.Exists(Path.Combine(Shared.Config.UserFolderPath, "data.db")));
            Assert.Equal(Shared.Config.Version, Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DatabaseVersion));
            Assert.Empty(Database.GetEntities<Asset>());
        }

        [Fact]
        public void AMigrationAppliesOnceToAnOlderDatabase()
        {
            // 1.11.2 resets the Bestellfix module timestamps
            Database.SetGeneralValue(GeneralValue.Key.DatabaseVersion, "1.10.0.0");
            Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateArticles, DateTime.UtcNow);
            Database.Initialize();
            Assert.False(Database.isBestellfixUpdatePresent());

            Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateArticles, DateTime.UtcNow);
            Database.Initialize();
            Assert.True(Database.isBestellfixUpdatePresent());
        }

        [Fact]
        public void GeneralValuesReadBackWhateverTheCulture()
        {
            var utc = new DateTime(2024, 3, 1, 13, 45, 30, 123, DateTimeKind.Utc);
            var local = new DateTime(2024, 12, 24, 8, 0, 0, DateTimeKind.Local);
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Database.SetGeneralValue(GeneralValue.Key.LastUpdate, utc);
            Database.SetGeneralValue(GeneralValue.Key.MandatoryUpdateAvailableSince, local);
            Database.SetGeneralValue(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp, true);
            Database.SetGeneralValue(GeneralValue.Key.ProducerId, 12345678901L);
            Database.SetGeneralValue<int?>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey, 7);
            Database.SetGeneralValue(GeneralValue.Key.ProducerName, "Müller & Söhne");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var readUtc = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate).Value;
                Assert.Equal(utc, readUtc);
                Assert.Equal(DateTimeKind.Utc, readUtc.Kind);
                Assert.Equal(local, Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.MandatoryUpdateAvailableSince));
                Assert.True(Database.GetGeneralNullableValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp));
                Assert.Equal(12345678901L, Database.GetGeneralNullableValue<long>(GeneralValue.Key.ProducerId));
                Assert.Equal(7, Database.GetGeneralNullableValue<int>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey));
                Assert.Equal("Müller & Söhne", Database.GetGeneralReferenceValue<string>(GeneralValue.Key.ProducerName));

                Database.SetGeneralValue<int?>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey, null);
                Assert.Null(Database.GetGeneralNullableValue<int>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey));
                Assert.Null(Database.GetGeneralReferenceValue<string>(GeneralValue.Key.WebTemplateVersion));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OrderListKeepsOneItemPerVorgangGuidSortedByChangeDate()
        {
            Func<string, string, OrderListItem> item = (guid, date) => new OrderListItem { VorgangGuid = guid, AenderungsDatum = date, Vorgang = "{}" };

            Assert.True(Database.insertOrderListItem(item("B", "2024-02-01")));
            Assert.True(Database.insertOrderListItem(item("A", "2024-03-01")));
            Assert.False(Database.insertOrderListItem(item("B", "2024-04-01")));
            Assert.True(Database.insertOrReplaceOrderListItem(item("B", "2024-05-01")));

            Assert.Equal(new[] { "A:2024-03-01", "B:2024-05-01" },
                Database.GetOrderListItemsSorted<OrderListItem>().Select(i => i.VorgangGuid + ":" + i.AenderungsDatum));
            Assert.True(Database.DeleteOrderListItem<OrderListItem>("A"));
            Assert.False(Database.OrderListItemExistByGuid<OrderListItem>("A"));
            Assert.False(Database.DeleteOrderListItem<OrderListItem>("A"));
        }

        [Fact]
        public void ProducersParseFromTheLoginResponsesList()
        {
            var response = Json.Deserialize<System.Collections.Generic.Dictionary<string, object>>(
                "{\"producers\":[{\"id\":3,\"name\":\"Eldavex\",\"email\":\"info@example.com\"},{\"id\":4,\"name\":\"Torberio\",\"email\":\"t@example.com\"}]}");

            var producers = Entity.ParseToList<Producer>(response["producers"]);

            Assert.Equal(new[] { "3 Eldavex info@example.com", "4 Torberio t@example.com" },
                producers.Select(p => p.Id + " " + p.Name + " " + p.Email));
        }
    }
}
