/*
 * Resolves the HTML file shown for an info page. Privacy and terms file names come from stored
 * general values joined onto the HTML folder. The imprint also checks that its file exists and
 * otherwise falls back to a configured default file.
 */
using BribeRen.Model;
using Util;

namespace BribeRen
{
	public static class InfoPageManager
	{
		public static string InfoPageFilePath(InfoPage infoPage)
		{
			string result = null;

			// For privacy and terms, a null or blank stored name yields null, and the file's
			// existence is not checked.
			if (infoPage == InfoPage.PrivacyNote) {
				var dynamicFileName = Database.GetGeneralReferenceValue<string> (GeneralValue.Key.DynamicPrivacyFileName);

				if (!dynamicFileName.IsNullOrWhiteSpace()) {
						result = System.IO.Path.Combine (Shared.Config.HtmlFolderPath, dynamicFileName);
				}
			}
			else if (infoPage == InfoPage.TermsOfUse) {
				var dynamicFileName = Database.GetGeneralReferenceValue<string> (GeneralValue.Key.DynamicTermsOfUseFileName);

				if (!dynamicFileName.IsNullOrWhiteSpace()) {
					result = System.IO.Path.Combine (Shared.Config.HtmlFolderPath, dynamicFileName);
				}
			}
			else if (infoPage == InfoPage.Imprint) {
				var dynamicFileName = Database.GetGeneralReferenceValue<string> (GeneralValue.Key.DynamicImpressumFileName);
				
				var htmlFileInfo = dynamicFileName != null ? new System.IO.FileInfo (System.IO.Path.Combine (Shared.Config.HtmlFolderPath, dynamicFileName)) : null;

				if (htmlFileInfo != null && htmlFileInfo.Exists) {
					result = htmlFileInfo.FullName;
				}
				else {
					// Reached when no name is stored or the combined path is not an existing file;
					// the result stays null if the default file is missing too.
					var defaultHtmlFileInfo = new System.IO.FileInfo(Shared.Config.InfoHtmlFileName);

					if (defaultHtmlFileInfo.Exists) {
						result = defaultHtmlFileInfo.FullName;
					}
				}
			}

			return result;
		}
	}
}
