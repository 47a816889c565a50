/*
 * Modal window that searches the local database for pages and assets matching SearchText and lists
 * them with icons. Choosing a result opens it and closes the window. All the work runs in the
 * Loaded handler, so SearchText must be set before the window is shown. That handler tracks the
 * search, reuses a cached result list or runs Search and caches its outcome, then fills the list
 * through ShowResults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms;
using Util;
using BribeRen.Model;
using System.Diagnostics;
using System.Globalization;

namespace BribeRen.UI
{
	/// <summary>
	/// Interaction logic for SearchResultsWindow.xaml
	/// </summary>
	public partial class SearchResultsWindow : Window
	{
		public string SearchText {
			get {
				return _searchText;
			}
			set {
				_searchText = value;
				// Writing SearchText updates searchTextLabel, so it can only be set after
				// InitializeComponent. The label shows the text wrapped in double quotes.
				searchTextLabel.Content = string.Format ("\"{0}\"", value.DoubleUnderscores ());
			}
		}

		public SearchResultsWindow ()
		{
			InitializeComponent ();
			SourceInitialized += (sender, e) => {
				this.HideTitleButtons();
			};

			this.Loaded += (sender, e) => {
				
				FontFamily = Shared.Fonts.DefaultFontFamily;
				Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
				Width = Shared.Dimensions.ModalWindowWidth;
				MinWidth = Shared.Dimensions.ModalWindowWidth;

				titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush ();
				titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
				titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

				searchTextLabel.FontSize = Shared.Dimensions.GeneralTextFontSize;
				searchTextLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush ();

				closeButton.Source = Shared.Images.SourceForImageName ("btn_close.png");
				closeButton.MouseDown += (i, l) => { Close(); };

				searchResults.SelectionChanged += (n, o) => {
					HandleResultSelection (searchResults.SelectedIndex);
				};

				var searchText = SearchText;

				UsageTracking.UsageTracker.Provider.Track("Search", new Dictionary<string,string> {{"term", Shared.Config.NormalizedSearchText(searchText)}});

				var results = Session.SearchCache.Get (searchText);

				// A null from the cache means a miss. The fresh list is stored so that reopening
				// the same search skips the database.
				if (results == null) {
					results = Search (searchText);
					Session.SearchCache.Add (searchText, results);
				}

				ShowResults (results);
			};
		}

		private readonly ImageSource itemImageSource = Shared.Images.SourceForImageName ("item.png");
		private readonly ImageSource categoryImageSource = Shared.Images.SourceForImageName ("category.png");
		private readonly ImageSource productImageSource = Shared.Images.SourceForImageName ("product.png");
		private readonly ImageSource defaultImageSource = Shared.Images.SourceForImageName ("file_default.png");

		private List<Entity> Search(string searchText)
		{
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			var normalizedSearchText = Shared.Config.NormalizedSearchText (searchText);

			Log.WriteLine ("normalized search text: " + normalizedSearchText);

			// Blank or whitespace-only text turns on the wildcard, so every row matches.
			var globalWildcard = searchText.Trim ()== string.Empty;

			// Tags are matched against the raw text and names against the normalized text. The
			// guard on an empty normalized text matters because Contains("") is true for every
			// name, which would otherwise match everything.
			Func<string, bool> tagsPredicate = tags => tags.Contains(searchText);
			Func<string, bool> normalizedNamePredicate = normalizedName => ! normalizedSearchText.IsNullOrWhiteSpace() && normalizedName.Contains (normalizedSearchText);

			Func<Asset, bool> assetPredicate = asset => {
				return globalWildcard || tagsPredicate(asset.Tags) || normalizedNamePredicate (asset.NormalizedName);
			};

			Func<Page, bool> pagePredicate = page => {
				return globalWildcard || tagsPredicate(page.Tags) || normalizedNamePredicate (page.NormalizedName);
			};

			var assetsFound = Database.Connection.Table<Asset>().Where(assetPredicate);

			var pagesFound = new List<Page> ();

			Database.Connection.Table<Product>().Where (pagePredicate).ForEach (entity => pagesFound.Add(entity));
			Database.Connection.Table<Category>().Where (pagePredicate).ForEach (entity => pagesFound.Add(entity));
			Database.Connection.Table<Item>().Where (pagePredicate).ForEach (entity => pagesFound.Add(entity));

			var results = new List<Entity> (pagesFound);
			results.AddRange (assetsFound);

			// Pages are added before assets, but this sort orders them together by display title:
			// an asset's Name or a page's Title. For example, an asset "Bolt" and a page "Anchor"
			// end up as Anchor, then Bolt.
			results.Sort ((first, second) => {
				var firstTitle = first is Asset ? ((Asset)first).Name : ((Page)first).Title;
				var secondTitle = second is Asset ? ((Asset)second).Name : ((Page)second).Title;
				return firstTitle.CompareTo(secondTitle);
			});

			stopWatch.Stop();

			Log.WriteLine(string.Format("searching and sorting took {0} ms.", stopWatch.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture)));

			return results;
		}

		/// <summary>
		/// Categories and products flagged AdditionalContent get the item icon, the same as items
		/// themselves. Any other page type gets null, meaning no icon.
		/// </summary>
		private ImageSource IconForPageEntity (Page page)
		{
			if (page is Category) {

				if (((Category)page).AdditionalContent) {
					return itemImageSource;
				}

				return categoryImageSource;
			}

			if (page is Product) {

				if (((Product)page).AdditionalContent) {
					return itemImageSource;
				}

				return productImageSource;
			}

			if (page is Item) {
				return itemImageSource;
			}

			return null;
		}

		private void ShowResults(List<Entity> results)
		{
			searchResults.Items.Clear ();

			foreach(var entity in results) {

				var pageEntity = entity as Page;
				var asset = entity as Asset;

				if (pageEntity != null) {
					
					var title = pageEntity.Title;
					// Result paths are resolved relative to the HTML folder, and asset icons are
					// read from those same files.
					var filePath = Path.Combine (Shared.Config.HtmlFolderPath, pageEntity.FileReference);
					var icon = IconForPageEntity (pageEntity);

					searchResults.Items.Add(new SearchResultItem { Title = title, Icon = icon, FilePath = filePath, Entity = pageEntity });
				}

				else if (asset != null) {

					var title = asset.Name;
					var filePath = Path.Combine (Shared.Config.HtmlFolderPath, asset.FileReference);
					// Asset icons come from the file itself, falling back to the generic file
					// image when the lookup returns null.
					var icon = filePath.IconImageSourceFromFile () ?? defaultImageSource;

					searchResults.Items.Add(new SearchResultItem { Title = title, Icon = icon, FilePath = filePath, Entity = asset });
				}

				// Pending window messages are processed after each item, so the window stays
				// responsive while a long result list fills.
				System.Windows.Forms.Application.DoEvents();
			}
		}

		/// <summary>
		/// The index follows searchResults.Items, which holds one SearchResultItem per result in
		/// sorted order.
		/// </summary>
		private void HandleResultSelection(int index)
		{
			((SearchResultItem)searchResults.Items [index]).Open ();
			Close ();
		}

		string _searchText;
	}
}
