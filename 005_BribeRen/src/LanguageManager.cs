/*
 * Singleton that stores the chosen language as a general value and applies a culture to the UI
 * thread of the running WPF application. ApplyLanguage and GetXmlLanguage both act on that
 * dispatcher thread, so the XmlLanguage reflects the last culture applied.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Threading;
using System.Globalization;
using BribeRen.Model;
using Util;

namespace BribeRen
{
	public class LanguageManager
	{
		public static readonly LanguageManager Shared = new LanguageManager ();

		private LanguageManager ()
		{

		}

		#region Public

		/// <summary>
		/// Matches only the two-letter prefix, so "fr-CH" gives the French name; null or any other
		/// code, such as "nl", falls through to German.
		/// </summary>
		public string LocalizedNameForLanguage (string id)
		{
			if (id != null && id.StartsWith("en")) {
				return StringLocalization.Localized ("LanguageEnglish");
			}
			else if (id != null && id.StartsWith("fr")) {
				return StringLocalization.Localized ("LanguageFrench");
			}
			else if (id != null && id.StartsWith("it")) {
				return StringLocalization.Localized ("LanguageItalian");
			}
			else if (id != null && id.StartsWith("es")) {
				return StringLocalization.Localized ("LanguageSpanish");
			}
			else {
				return StringLocalization.Localized ("LanguageGerman");
			}
		}
			
		public string SelectedLanguage
		{
			get {
				return Database.GetGeneralReferenceValue<string> (GeneralValue.Key.SelectedLanguage);
			}
			set {
				// Null or empty deletes the stored value instead of saving an empty string.
				if (value != null && value.Length > 0) {
					Database.SetGeneralValue<string> (GeneralValue.Key.SelectedLanguage, value);
				}
				else {
					Database.DeleteGeneralValue (GeneralValue.Key.SelectedLanguage);
				}
			}
		}

		/// <summary>
		/// For nil, empty or invalid language values, the Thread's IUCulture
		/// isn't changed at all, leaving the choice up to GDI+ or the WPF.
		/// </summary>
		public void ApplyLanguage (string language)
		{
			if (language != null && language.Length > 0) {
				try {
					// An unknown culture name makes the CultureInfo constructor throw; the
					// exception is logged and the culture stays as it was.
					GetThread ().CurrentUICulture = new CultureInfo (language);
				}
				catch (Exception ex) {
					Log.WriteLine (ex);
				}
			}
		}

		public XmlLanguage GetXmlLanguage ()
		{
			return XmlLanguage.GetLanguage (GetThread ().CurrentUICulture.IetfLanguageTag);
		}
		#endregion

		#region Internal

		Thread GetThread ()
		{
			return System.Windows.Application.Current.Dispatcher.Thread;
		}
		#endregion
	}
}
