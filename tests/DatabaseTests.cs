using System;
using System.Globalization;
using System.Threading;
using BribeRen;
using BribeRen.Model;
using Xunit;

namespace Tests
{
    public class DatabaseTests : ProgramTest
    {
        [Fact]
        public void AMigrationAppliesOnceToAnOlderDatabase()
        {
            // 1.11.2 resets the Bestellfix module timestamps
            Database.SetGeneralValue(GeneralValue.Key.DatabaseVersion, "1.10.0.0");
            Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateArticles, DateTime.UtcNow);
            Database.Initialize();
            Assert.False(Database.isBestellfixUpdatePresent());
            Assert.Equal(Shared.Config.Version, Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DatabaseVersion));

            Database.SetGeneralValue(GeneralValue.Key.LastBestellfixUpdateArticles, DateTime.UtcNow);
            Database.Initialize();
            Assert.True(Database.isBestellfixUpdatePresent());
        }

        [Fact]
        public void GeneralValuesReadBackWhateverTheCulture()
        {
            var utc = new DateTime(2024, 3, 1, 13, 45, 30, 123, DateTimeKind.Utc);
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Database.SetGeneralValue(GeneralValue.Key.LastUpdate, utc);
            Database.SetGeneralValue<int?>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey, 7);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var readUtc = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate).Value;
                Assert.Equal(utc, readUtc);
                Assert.Equal(DateTimeKind.Utc, readUtc.Kind);

                Database.SetGeneralValue<int?>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey, null);
                Assert.Null(Database.GetGeneralNullableValue<int>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
