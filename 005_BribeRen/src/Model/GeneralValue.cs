/*
 * Stores one named setting as an Entity row holding a string Value. The Key enum lists the
 * settings the app keeps, such as the producer data, update timestamps, the database version and
 * base URLs.
 */
using Newtonsoft.Json.Linq;
using System;

namespace BribeRen.Model
{
    public class GeneralValue : Entity
    {
        /// <summary>
        /// The numbers are written out, so reordering the members does not change them; 15 is not
        /// used.
        /// </summary>
        public enum Key
        {
            ProducerId = 1,
            ProducerName = 2,
            ProducerEmail = 3,
            LastUpdate = 4,
            MandatoryUpdateAvailableSince = 5,
            HasBeenLoggedInBeforeClosingApp = 6,
            WebTemplateVersion = 7,
            AGBConfirmed = 8,
            DeviceId = 9,
            DynamicImpressumFileName = 10,
            DynamicPrivacyFileName = 11,
            DynamicTermsOfUseFileName = 12,
            LastExpertUpdate = 13,
            BestellfixLogin = 14,
            BestellfixLastFullSyncDate = 16,
            DatabaseVersion = 17,
            LastBestellfixUpdateRequest = 18,
            BestellfixSettings = 19,
            BaseUrl = 20,
            TorberioBaseUrl = 21,
            LastBestellfixUpdateArticles = 22,
            LastBestellfixUpdateProductFamilies = 23,
            LastBestellfixUpdateVariants = 24,
            LastBestellfixUpdateUi = 25,
            LastBestellfixUpdateValueLists = 26,
            LastBestellfixUpdateColors = 27,
            LastBestellfixUpdateScripts = 28,
            LastBestellfixUpdateProductGroups = 29,
            LastBestellfixUpdateColorShortNames = 30,
            LastBestellfixUpdateSurfaces = 31,
            PrinotorAgbConfirmed = 32,
            TorberioAgbConfirmed = 33,
            LastBestellfixUpdateColorGroups = 34,
            SelectedLanguage = 35,
            LastSelectedAssetMailListPrimaryKey = 36,
        }

        /// <summary>
        /// Every setting is held as text. For example, DatabaseVersion is read as a String and
        /// parsed into a Version by DatabaseMigrationManager.
        /// </summary>
        public String Value { get; set; }
    }
}
