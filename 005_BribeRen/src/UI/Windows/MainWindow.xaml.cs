/*
 * Hosts three Awesomium web controls (Normal, Expert and Order), each wrapped in a
 * WindowsFormsHost in grid row 1, with only the one named by CurrentWebView visible at a time.
 * Every frame load in any control is passed to HandleNavigationStarted, which routes asset URLs,
 * expert-system URLs and query-string commands (through HandleUrlQuery) to file navigation, photo
 * and sketch file work, JavaScript calls or a switch to another view. The navigation methods share
 * state through the Session.ContentStack flags expertActive and bestellfixActive, which they set
 * or clear according to the NavigationSource they receive. SetupWebBrowser, called from
 * window_Loaded, must run before any view switch or navigation, because the hosts and controls are
 * null until then. Overlay controls temporarily take the place of the visible web host in the same
 * grid row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Awesomium.Core;
using Awesomium.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using Util;
using BribeRen.Communication;
using BribeRen.Model;
using BribeRen.Properties;
using BribeRen.UsageTracking;

namespace BribeRen.UI
{
    // <summary>
    // Interaction Logic for MainWindow.xaml
    // </summary>

    public partial class MainWindow
    {
        /// <summary>
        /// Panel placed in grid row 0. It comes from Shared.UIControls when that is set, otherwise
        /// a default MainPanel is used. HandleSearchButton reads its search box.
        /// </summary>
        protected IMainPanel mainPanel;

        /// <summary>
        /// OpenNextDialog keeps showing this dialog modally for as long as it is still non-null
        /// after each dialog closes.
        /// </summary>
        public Window NextDialogToOpen { get; set; }
        /// <summary>
        /// Run by ShowLoginWindow, through Instance, after the login dialog has closed.
        /// </summary>
        public Action backgroundLoginAction;
        public string backgroundLoginUser = "";
        public string backgroundLoginPassword = "";

        /// <summary>
        /// Created by SetupWebBrowser through AddWebView, and null before that.
        /// </summary>
        private WebControl webBrowserNormal;
        private WebControl webBrowserExpert;
        private WebControl webBrowserOrder;

        /// <summary>
        /// Each host wraps the matching WinForms web control so it can sit in the WPF grid. All
        /// three share row 1.
        /// </summary>
        private WindowsFormsHost hostNormal;
        private WindowsFormsHost hostExpert;
        private WindowsFormsHost hostOrder;

        /// <summary>
        /// Selects the control and host that GetCurrentWebControl and GetCurrentWebHost return, and
        /// therefore the view that Navigate drives.
        /// </summary>
        private WebView CurrentWebView;

        /// <summary>
        /// Returns the path of index.html in HtmlFolderPath, or null when that file is absent, so
        /// NavigateToStartPage can fall back to a blank page.
        /// </summary>
        private static string StartPageFilePath
        {
            get
            {
                var startpageFile = Path.Combine(Shared.Config.HtmlFolderPath, "index.html");
                if (!new FileInfo(startpageFile).Exists)
                {
                    return null;
                }

                return startpageFile;
            }
        }

        /// <summary>
        /// Set in window_Loaded. productPage, openDocument and ShowLoginWindow reach the window
        /// through it.
        /// </summary>
        public static MainWindow Instance { get; set; }
        public System.Windows.Controls.Grid Grid { get{ return grid; } }

        /// <summary>
        /// Cryptography and the file log are set up before anything else, so the version lines
        /// below are written after FileLog has its path.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Cryptography.Setup(Shared.Keys.CryptographySalt, Shared.Keys.CryptographyVector);
            FileLog.Setup(Shared.Config.LogFilePath);

            Log.WriteLine("app version: " + Shared.Config.Version);
            Log.WriteLine("app version for UI: " + Shared.Config.VersionToDisplayInUI);
            Log.WriteLine("ClientUpdateEnabled: " + Shared.Config.ClientUpdateEnabled);
            Log.WriteLine("NumberOfWrongPasswordsToWipeData: " + Shared.Config.NumberOfWrongPasswordsToWipeData);
            Log.WriteLine("LogoutYieldsDefaultUser: " + Shared.Config.LogoutYieldsDefaultUser);

            // Every queued tracking event is logged, e.g. a parameter set {a: 1, b: x} is written
            // as "provider event queued: name (a: 1, b: x)".
            UsageTracker.Provider.EventQueued += (provider, name, parameters) => {
                var parametersString = string.Join(", ", parameters.GetEnumerable().Select(pair => string.Format("{0}: {1}", pair.Key, pair.Value)));
                Log.WriteLine(string.Format("{0} event queued: {1} ({2})", provider, name, parametersString));
            };

            // An unhandled UI-thread exception is logged, tracked, shown in a modal ErrorWindow,
            // and then the tracking queue is written to disk. Any exception thrown inside this
            // handler is swallowed by the empty catch.
            Application.Current.DispatcherUnhandledException += (s, args) => {
                try
                {
                    Log.WriteLine(args.Exception);
                    UsageTracker.Provider.Track("Internal_Uncatched_Exception", new Dictionary<string, string>
                    {
                        {"exception", args.Exception.ToString()}
                    });
                    var errorWindow = new ErrorWindow();
                    errorWindow.SetExceptionMessage(args.Exception);
                    errorWindow.ShowDialog();
                    UsageTracker.Provider.EventQueue.Save(FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.TrackingEventQueueFilePath));
                }
                catch{
                }
            };

            // When the config flag is set, the process-wide callback returns true for every server
            // certificate, whatever sslPolicyErrors reports. This applies to all
            // ServicePointManager-based HTTPS requests in the process.
            if (Shared.Config.IgnoreSSLTrustFailure) {
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                        delegate (Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                        {
                            return true;
                        };
                }
                catch (Exception e)
                {
                    Log.WriteLine(e);
                }
            }

            this.FontFamily = Shared.Fonts.DefaultFontFamily;
            Background = Shared.Colors.mainWindowColorBackground.ToSolidColorBrush();
            Title = Title.Localized();
            MinWidth = Shared.Dimensions.MainWindowMinWidth;
            MinHeight = Shared.Dimensions.MainWindowMinHeight;

            // Row 0 is sized to the panel's own Height, so the web views in row 1 get the
            // remaining space.
            mainPanel = (Shared.UIControls != null) ? Shared.UIControls.MainPanel : new MainPanel();
            System.Windows.Controls.Grid.SetRow(mainPanel.UserControl, 0);
            grid.Children.Add(mainPanel.UserControl);
            mainPanelHeight.Height = new System.Windows.GridLength(mainPanel.UserControl.Height);
        }

        /// <summary>
        /// Recurses after each modal dialog closes. The chain ends only once NextDialogToOpen has
        /// been set back to null.
        /// </summary>
        public void OpenNextDialog()
        {
            if (NextDialogToOpen != null) {
                NextDialogToOpen.ShowDialog(this);
                OpenNextDialog();
            }
        }

        /// <summary>
        /// The checks run in a fixed order: asset prefix, then expert-system scheme, then a query
        /// string, then a plain page lookup, so an asset URL with a query never reaches
        /// HandleUrlQuery. Example: AssetReferenceUrlPattern + "42/" gives the id "42", which is
        /// parsed and looked up as asset 42.
        /// </summary>
        private void HandleNavigationStarted(string address)
        {
            Log.WriteLine(address);

            var assetRootUrl = Shared.Config.AssetReferenceUrlPattern;
            var expertRootExternalString = Shared.Config.ExpertRootUrlScheme;
            bool handlingAssetUrl = address.StartsWith(assetRootUrl);
            bool handlingExpertSystem = address.StartsWith(expertRootExternalString);
            string query = QueryFromUrlString(address);

            if (handlingAssetUrl) {
                // Replace removes every occurrence of the pattern, not only the leading one. The
                // trailing slash is cut off before the id is parsed.
                var id = address.Replace(assetRootUrl, "");
                if (id.EndsWith("/")) {
                    id = id.Substring(0, id.Length - 1);
                }
                var idValue = id.ParseInt64OrDefault();
                var asset = Database.GetEntityWithKey<Asset>(idValue);
                if (asset != null) {
                    // A locally valid asset opens straight from HtmlFolderPath and is tracked as
                    // shown. Otherwise a modal PendingRequestWindow is opened to load the asset's
                    // MD5 checksum.
                    if (AssetManager.CheckValidAssetLocally(asset)) {
                        var filepath = Path.Combine(Shared.Config.HtmlFolderPath, asset.FileReference);
                        NavigateToFile(filepath);
                        Database.TrackShow(asset);
                    } else {
                        var pendingRequestWindow = new PendingRequestWindow {
                            RequestPurpose = PendingRequestWindow.Purpose.LoadAssetMD5Checksum,
                            RequestOptions = new Dictionary<string, object> {
                                {"asset", asset}
                            }
                        };
                        pendingRequestWindow.ShowDialog(this);
                    }
                } else {
                    Log.WriteLine(string.Format("Error: asset {0} does not exist in database.", idValue));
                }
            } else if (handlingExpertSystem) {
                // The view is switched first, so that NavigateToFile and Navigate act on the
                // Expert control. Example: scheme + "a/b.html/" resolves to
                // HtmlExpertSystemFolderPath\a/b.html once the trailing slash is removed.
                SetCurrentWebView(WebView.Expert);

                var relativePath = address.Replace(expertRootExternalString, "");
                var absolutePath = Path.Combine(Shared.Config.HtmlExpertSystemFolderPath, relativePath);
                if (absolutePath.EndsWith("/")) {
                    absolutePath = absolutePath.Substring(0, absolutePath.Length - 1);
                }
                NavigateToFile(absolutePath);
            } else if (query.IsNotNullOrWhiteSpace()) {
                HandleUrlQuery(query);
            } else {
                // Plain addresses only record a show when they match a known page; nothing is
                // navigated here.
                var page = Database.FindPageWithUrl(address);
                if (page != null) {
                    Database.TrackShow(page);
                }
            }
        }

        private void HandleNavigationFinished(string address)
        {
            Log.WriteLine(address);
        }

        /// <summary>
        /// Clears the current control's cache and maps CurrentWebView to a NavigationSource, which
        /// stays null if no case matches. It then dispatches on the "function" argument.
        /// </summary>
        private void HandleUrlQuery(string query)
        {
            Log.WriteLine(query);
            ClearCurrentCache();

            NavigationSource? navigationSource = null;
            switch (CurrentWebView)
            {
            case WebView.Normal:
                navigationSource = NavigationSource.Normal;
                break;
            case WebView.Expert:
                navigationSource = NavigationSource.Expert;
                break;
            case WebView.Order:
                navigationSource = NavigationSource.Order;
                break;
            }

            // The query has already been unescaped by QueryFromUrlString.
            // "function=x&product=p1&flag" yields {function: x, product: p1}, because pairs
            // without exactly one '=' are dropped and a repeated key keeps its last value. A value
            // containing '=' splits into more than two parts and is dropped, so the sketch data
            // gets its '=' padding back in DecodeFromUrlParamToBase64.
            var arguments = new Dictionary<string, string>();
            foreach (var keyValueString in query.Split('&')) {
                var keyValue = keyValueString.Split('=');
                if (keyValue.Length == 2) {
                    arguments[keyValue[0]] = keyValue[1];
                }
            }

            var function = arguments.GetOrDefault("function");

            // Outside the order flow, expertActive is cleared first. That makes a call from the
            // Expert view count as switching away in NavigateToStartPage, which then really
            // navigates instead of only showing the Normal view.
            if (function == Shared.Config.PrinotorRootUrlFunction) {
                if (Session.ContentStack.bestellfixActive) {
                    if (navigationSource == NavigationSource.Expert && navigationSource.HasValue) {
                        NavigateToBestellfix(null, navigationSource);
                    }else{
                        NavigateToStartPage(navigationSource);
                    }
                } else {
                    Session.ContentStack.expertActive = false;
                    NavigateToStartPage(navigationSource);
                }
            } else if (function == Shared.Config.OpenExpertUrlFunction || function == Shared.Config.GoExpertUrlFunction) {
                NavigateToExpertSystem(navigationSource);
            } else if (function == Shared.Config.GoExpertRootUrlFunction) {
                // NavigateToExpertSystem loads index.html only when the control is blank, so an
                // already loaded expert page is returned to its root by calling its resetState()
                // function.
                if (webBrowserExpert.IsDocumentReady) {
                    webBrowserExpert.ExecuteJavascript("resetState()");
                }
                NavigateToExpertSystem(navigationSource);
            } else if (function == Shared.Config.OpenBestellfixUrlFunction || function == Shared.Config.GoBestellfixUrlFunction) {
                // The GUID may be absent. In that case NavigateToBestellfix only shows the Order
                // view and does not add a variant.
                var productGuid = arguments.GetOrDefault("productguid");
                NavigateToBestellfix(productGuid, navigationSource);
            } else if (function == "undefined") {
                DLog.WriteLine(function);
            } else if (function == Shared.Config.DeletePhotoFunction) {
                var fileAndExtension = arguments.GetOrDefault("image");
                deletePhoto(fileAndExtension);
            } else if (function == Shared.Config.SaveSketchFunction) {
                var base64 = arguments.GetOrDefault("base");
                var filename = arguments.GetOrDefault("name");
                saveSketch(filename, base64);
            } else if (function == Shared.Config.OpenProducerHelpFunction) {
                // Removes the producerhelp image folder through DeleteDirectoryWithContents before
                // asking the page to reload its slides. saveSketch creates the folder again on the
                // next save.
                FileSystem.DeleteDirectoryWithContents(ProducerHelpImagesAbsolutePath);
                CallJSLoadSlideImages();
            } else if (function == Shared.Config.OpenDocumentFunction) {
                var documentPath = arguments.GetOrDefault("document");
                openDocument(documentPath);
            } else if (function == Shared.Config.ProductPageFunction) {
                // expertActive is set before productPage, so ShowGeneralWebview, which leaves the
                // flags alone for Normal and Expert sources, keeps it set.
                Session.ContentStack.expertActive = true;
                var productString = arguments.GetOrDefault("product");
                productPage(productString, navigationSource);
            } else if (function == Shared.Config.OpenCameraFunction || function == Shared.Config.OpenMailFunction) {
                Log.WriteLine(function + " not supported");
            }
        }

        /// <summary>
        /// The trailing separator carries through Path.Combine and GetFullPath. As a result the
        /// absolute path ends in a separator, and the prefix checks in saveSketch and deletePhoto
        /// compare against the whole folder name.
        /// </summary>
        private string ProducerHelpImagesRelativePath { get { return "producerhelp/"; } }
        private string ProducerHelpImagesAbsolutePath { get { return Path.GetFullPath(Path.Combine(Shared.Config.HtmlExpertSystemFolderPath, ProducerHelpImagesRelativePath)); } }

        /// <summary>
        /// Example: "abc" resolves to HtmlFolderPath\abc.html. A missing file is only logged and
        /// the view is left unchanged. Otherwise the Normal view is shown and the file is opened in
        /// it.
        /// </summary>
        private void productPage(string productString, NavigationSource? navigationSource)
        {
            var productPageFile = Path.Combine(Shared.Config.HtmlFolderPath, productString + ".html");
            if (!new FileInfo(productPageFile).Exists) {
                Log.WriteLine("file does not exist: " + productPageFile);
                return;
            }

            ShowGeneralWebview(navigationSource);
            Instance.NavigateToFile(productPageFile);
        }

        /// <summary>
        /// "../x.pdf" resolves outside HtmlFolderPath, fails the prefix check and is ignored
        /// silently. Files inside the folder open in the current view if they are .html, and
        /// through the shell otherwise.
        /// </summary>
        private void openDocument(string documentString)
        {
            var file = Path.GetFullPath(Path.Combine(Shared.Config.HtmlFolderPath, documentString));

            if (!file.StartsWith(Path.GetFullPath(Shared.Config.HtmlFolderPath) + Path.DirectorySeparatorChar)) {
                return;
            }

            if (!new FileInfo(file).Exists) {
                Log.WriteLine("file does not exist: " + file);
                return;
            }

            Instance.NavigateToFile(file);
        }

        /// <summary>
        /// Steps run in order: folder check, folder creation, data check, removal of any existing
        /// file (a failure aborts), decoding, writing, then a refresh of the slide list. Malformed
        /// data makes FromBase64String throw a FormatException, which this method does not catch.
        /// </summary>
        private void saveSketch(string fileName, string base64param)
        {
            var directoryPath = ProducerHelpImagesAbsolutePath;
            var fullFileName = Path.GetFullPath(Path.Combine(directoryPath, fileName));

            if (!fullFileName.StartsWith(directoryPath)) {
                return;
            }

            if (!new DirectoryInfo(directoryPath).Exists) {
                Directory.CreateDirectory(directoryPath);
            }

            if (base64param.IsNullOrWhiteSpace()) {
                Log.WriteLine("missing 'base' data.");
                return;
            }

            if (new FileInfo(fullFileName).Exists) {
                try { 
                    File.Delete(fullFileName);
                } catch(Exception ex) {
                    Log.WriteLine(ex);
                    return;
                }
            }

            Log.WriteLine("saving image: " + fullFileName);

            var base64string = DecodeFromUrlParamToBase64(base64param);
            byte[] data = System.Convert.FromBase64String(base64string);
            File.WriteAllBytes(fullFileName, data);

            CallJSLoadSlideImages();
        }

        /// <summary>
        /// The path must stay inside the producerhelp folder. A missing file is logged. A failed
        /// delete is logged and returns before the slide list is refreshed.
        /// </summary>
        private void deletePhoto(string fileName)
        {
            var directoryPath = ProducerHelpImagesAbsolutePath;
            var fullFileName = Path.GetFullPath(Path.Combine(directoryPath, fileName));

            if (!fullFileName.StartsWith(directoryPath)) {
                return;
            }

            if (!new FileInfo(fullFileName).Exists) {
                Log.WriteLine("file does not exist: " + fullFileName);
                return;                
            }

            try
            {
                Log.WriteLine("deleting image: " + fullFileName);
                File.Delete(fullFileName);
            } catch(Exception ex) {
                Log.WriteLine(ex);
                return;
            }

            CallJSLoadSlideImages();
        }

        /// <summary>
        /// Example: a folder holding a.png and B.JPG produces
        /// load_slide_images("producerhelp/",["producerhelp/a.png","producerhelp/B.JPG"]).
        /// Extensions match case-insensitively, only the top folder is scanned, and an empty folder
        /// sends []. The script runs in whichever control is current, and script errors are only
        /// logged.
        /// </summary>
        private void CallJSLoadSlideImages()
        {
            if (new DirectoryInfo(ProducerHelpImagesAbsolutePath).Exists) {
                string[] fileExtensions = {".png", ".jpg"};
                var producerHelpRelativePath = ProducerHelpImagesRelativePath;
                var files = Directory.EnumerateFiles(ProducerHelpImagesAbsolutePath, "*.*", SearchOption.TopDirectoryOnly)
                                       .Where(path => fileExtensions.Any(s => path.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                                       .Select(s => "\"" + Path.Combine(producerHelpRelativePath, new FileInfo(s).Name) + "\"");

                var quotedFiles = string.Join(",", files);

                var js = "load_slide_images(\"" + ProducerHelpImagesRelativePath + "\"," + "[" + quotedFiles + "]" + ")";

                Log.WriteLine("CallJSLoadSlideImages:" + Environment.NewLine + js);

                try { 
                    GetCurrentWebControl().ExecuteJavascript(js);
                } catch(Exception ex) {
                    Log.WriteLine(ex);
                }
            } else {
                Log.WriteLine("expert producerhelp images folder does not exist");
            }
        }

        private string DecodeFromUrlParamToBase64(string urlParam)
        {
            // Converts URL-safe base64 to standard base64 and pads the length to a multiple of 4.
            string source = urlParam.Replace('-', '+').Replace('_', '/');
            // Length 6 gives (4 - 2) % 4 = 2 '=' signs, length 3 gives 1, and length 8 gives (4 -
            // 0) % 4 = 0, so no padding is added.
            source = source.PadRight(source.Length + (4 - source.Length % 4) % 4, '=');
            return source;
        }

        /// <summary>
        /// Shows the login dialog modally, then runs any background login action. The start page
        /// opens only when goToStartpage is true and the user is logged in. The window closes and
        /// the application shuts down when nobody is logged in, login was not skipped and no
        /// background login is running. Queued follow-up dialogs open last.
        /// </summary>
        public void ShowLoginWindow(bool autoLogin, bool goToStartpage = true, Action<Communicator.LoginResultStatus> afterLoginCallback = null)
        {
            var loginWindow = new LoginWindow();
            loginWindow.AutoLogin = autoLogin;
            loginWindow.SkippingNavigation = !goToStartpage;
            loginWindow.AfterLoginCallback = afterLoginCallback;
            loginWindow.ShowDialog(this);

            if (Instance.backgroundLoginAction != null) {
                Instance.backgroundLoginAction();
            }

            if (goToStartpage && Session.LoggedIn) {
                NavigateToStartPage(null);
            } else if (!Session.LoggedIn && !loginWindow.SkippingLogin && !Session.BackgroundLoginRunning) {
                Close();
                if (Application.Current != null) {
                    Application.Current.Shutdown();
                }
            }

            OpenNextDialog();
        }

        /// <summary>
        /// Always shows the Normal view, but only navigates when the source is null or Normal, or
        /// when it is Expert with expertActive false. For Order, or for Expert with expertActive
        /// true, the Normal view keeps its previous page. When index.html is missing, the view is
        /// reset to about:blank.
        /// </summary>
        public void NavigateToStartPage(NavigationSource? navigationSource = null)
        {
            ShowGeneralWebview(navigationSource);
            var startpageFile = StartPageFilePath;
            if (startpageFile != null && new FileInfo(startpageFile).Exists) {
                bool switchingFromExpert = navigationSource == NavigationSource.Expert
                                        && navigationSource.HasValue
                                        && !Session.ContentStack.expertActive;
                bool ignoringNavigationSource = !navigationSource.HasValue
                                             || navigationSource == NavigationSource.Normal;
                if (ignoringNavigationSource || switchingFromExpert) {
                    Session.ContentStack.expertActive = false;
                    Session.ContentStack.bestellfixActive = false;
                    var relativePath = new System.Uri(startpageFile).ToString();
                    Navigate(relativePath);
                }
            } else {
                ResetWebBrowser();
            }
        }

        /// <summary>
        /// Normal and Expert sources leave both flags as they are, Order clears only
        /// bestellfixActive, and null clears both. The Normal view is shown in every case.
        /// </summary>
        private void ShowGeneralWebview(NavigationSource? navigationSource)
        {
            switch (navigationSource)
            {
            case NavigationSource.Normal:
            case NavigationSource.Expert:
                break;
            case NavigationSource.Order:
                Session.ContentStack.bestellfixActive = false;
                break;
            default:
                Session.ContentStack.expertActive = false;
                Session.ContentStack.bestellfixActive = false;
                break;
            }
            SetCurrentWebView(WebView.Normal);
        }

        /// <summary>
        /// Sets the flags from the source, then shows the Expert view. Expert index.html is loaded
        /// only while the control's Source is blank, so a page that is already loaded keeps its
        /// state.
        /// </summary>
        public void NavigateToExpertSystem(NavigationSource? navigationSource)
        {
            switch (navigationSource)
            {
            case NavigationSource.Normal:
                Session.ContentStack.expertActive = false;
                break;
            case NavigationSource.Expert:
                Session.ContentStack.expertActive = true;
                break;
            case NavigationSource.Order:
                Session.ContentStack.bestellfixActive = true;
                break;
            default:
                Session.ContentStack.expertActive = false;
                Session.ContentStack.bestellfixActive = false;
                break;
            }
            SetCurrentWebView(WebView.Expert);

            if (Utilities.IsBlank(GetCurrentWebControl().Source)) {
                var indexFile = Path.Combine(Shared.Config.HtmlExpertSystemFolderPath, "index.html");
                NavigateToFile(indexFile);
            }
        }

        /// <summary>
        /// Whatever the source, bestellfixActive ends up true after the switch to the Order view. A
        /// blank control first loads the order index.html. Otherwise the variant is added at once.
        /// </summary>
        public void NavigateToBestellfix(string productGuid, NavigationSource? navigationSource)
        {
            switch (navigationSource)
            {
            case NavigationSource.Normal:
                break;
            case NavigationSource.Order:
                Session.ContentStack.bestellfixActive = true;
                break;
            case NavigationSource.Expert:
                Session.ContentStack.expertActive = true;
                break;
            default:
                Session.ContentStack.expertActive = false;
                Session.ContentStack.bestellfixActive = false;
                break;
            }
            SetCurrentWebView(WebView.Order);
            Session.ContentStack.bestellfixActive = true;
            var currentControl = GetCurrentWebControl();
            if (Utilities.IsBlank(currentControl.Source)) {
                var indexFile = Path.Combine(Shared.Config.HtmlBestellfixFolderPath, "index.html");
                NavigateToFile(indexFile);
                // Declared as null first so that the lambda can refer to itself when it
                // unsubscribes.
                FrameEventHandler frameComplete = null;

                // The variant is added only after the first frame of the freshly loaded index page
                // has finished, because addExternalVariant is called through that page.
                frameComplete = (sender, frameEventArgs) =>
                {
                    currentControl.LoadingFrameComplete -= frameComplete;   // assure this event is only handled once
                    if (productGuid != null && productGuid != "") {
                        openExternalVariant(productGuid, navigationSource);
                    }
                };

                currentControl.LoadingFrameComplete += frameComplete;
            } else if (productGuid != null && productGuid != "") {
                openExternalVariant(productGuid, navigationSource);
            }
        }

        /// <summary>
        /// Blank paths are ignored and missing files are only logged. An extension that is exactly
        /// ".html" (compared case-sensitively, so ".HTML" goes to the shell) opens in the current
        /// view. Any other file is handed to Process.Start, which opens it with its associated
        /// program.
        /// </summary>
        public void NavigateToFile(string path)
        {
            if (!path.IsNullOrWhiteSpace()) {
                if (new FileInfo(path).Exists) {
                    if (new FileInfo(path).Extension.Equals(".html")) {
                        var relativePath = new System.Uri(path).ToString();
                        Navigate(relativePath);
                    } else {
                        try {
                            System.Diagnostics.Process.Start(path);
                        }
                        catch (Exception e) {
                            Log.WriteLine(e);
                            // Both callbacks given to As show the same localized message with the
                            // path. The Win32 one logs the error codes first.
                            e.As<System.ComponentModel.Win32Exception>(
                                    win32Ex => {
                                        int errorCode = win32Ex.ErrorCode;
                                        int nativeErrorCode = win32Ex.NativeErrorCode;
                                        Log.WriteLine($"ErrorCode: {errorCode}   NativeErrorCode: {nativeErrorCode}");
                                        // It's not an error if the user chose not to open the file
                                        if (nativeErrorCode == 1223)
                                            return;
                                        MessageBox.Show(string.Format("CouldNotOpenFileErrorMessage".Localized(), path));
                                    },
                                    () => {
                                        MessageBox.Show(string.Format("CouldNotOpenFileErrorMessage".Localized(), path));
                                    }
                            );
                        }
                    }
                } else {
                    Log.WriteLine("file does not exist: " + path);
                }
            }
        }

        /// <summary>
        /// Shows the Normal view, with the flags handled as ShowGeneralWebview does, and loads the
        /// URL, which must be absolute for the Uri in Navigate.
        /// </summary>
        public void NavigateToOnlineURL(string url, NavigationSource? navigationSource)
        {
            ShowGeneralWebview(navigationSource);
            Navigate(url);
        }

        /// <summary>
        /// Clears both flags, shows the Normal view and loads about:blank, which makes Navigate
        /// hide that host.
        /// </summary>
        public void ResetWebBrowser()
        {
            ShowGeneralWebview(null);
            Navigate("about:blank");
        }

        public static string QueryFromUrlString(string url)
        {
            var partsFromDecodedUrl = System.Uri.UnescapeDataString(url).Split('?');
            string query = partsFromDecodedUrl.Length > 1 ? partsFromDecodedUrl.LastOrDefault() : null;

            return query;
        }

        /// <summary>
        /// Chooses the download source type from the asset. A public asset uses PublicURL for an
        /// http(s) PublicFileUrl and PublicRelative otherwise. A private asset that has either URL
        /// set uses PrivateURL for an http(s) PrivateFileUrl and PrivateHashed otherwise. A private
        /// asset with neither URL uses PrivateRelative. Example: private, PublicFileUrl "x",
        /// PrivateFileUrl empty gives PrivateHashed. A null asset does nothing.
        /// </summary>
        public void RequestDynamicFile(Asset asset)
        {
            if (asset != null) {

                Log.WriteLine(asset.ToString());

                Func<string, bool> isUrlPath = path => path.StartsWith("http://") || path.StartsWith("https://");

                bool hasAccessToken = !asset.PublicFileUrl.IsNullOrWhiteSpace() ||
                                      !asset.PrivateFileUrl.IsNullOrWhiteSpace();

                var sourceType = asset.IsPublic
                               ? (isUrlPath(asset.PublicFileUrl) ? FileDownloadInfo.FileType.PublicURL
                                                                 : FileDownloadInfo.FileType.PublicRelative)
                               : hasAccessToken ? (isUrlPath(asset.PrivateFileUrl) ? FileDownloadInfo.FileType.PrivateURL
                                                                                   : FileDownloadInfo.FileType.PrivateHashed)
                                                : FileDownloadInfo.FileType.PrivateRelative;

                // The destination is the same HtmlFolderPath plus FileReference path that
                // HandleNavigationStarted opens once the asset checks out locally, and the MD5
                // checksum is passed along for the download to be compared against.
                var fileInfo = new FileDownloadInfo {
                    Operation = FileDownloadInfo.OperationType.Update,
                    SourcePath = asset.FileUrl,
                    SourceType = sourceType,
                    Length = asset.FileLength,
                    AbsoluteDestinationPath = Path.Combine(FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlFolderPath), asset.FileReference),
                    ExpectedChecksum = asset.MD5Checksum
                };

                DownloadOperationList.Add(fileInfo);
                var updatingWindow = new UpdatingWindow {
                    DownloadPurpose = UpdatingWindow.Purpose.DownloadDynamicContent
                };
                updatingWindow.ShowDialog(this);
                OpenNextDialog();
            }
        }

        public void ShowDynamicFileDownloadErrorMessage()
        {
            MessageBox.Show(this, "FileCannotBeDownloadedDynamicallyErrorMessage".Localized(), "FileCannotBeDownloadedDynamicallyErrorTitle".Localized());
        }

        public delegate void assetParamDelegate(Asset asset);

        /// <summary>
        /// Placeholder text and empty text make the box flash instead of opening a search.
        /// Whitespace-only text still counts as a search.
        /// </summary>
        public void HandleSearchButton()
        {
            if (!mainPanel.SearchBox.PlaceholderActive() && !string.IsNullOrEmpty(mainPanel.SearchBox.Text)) {
                var searchResultsWindow = new SearchResultsWindow {
                    SearchText = mainPanel.SearchBox.Text
                };
                searchResultsWindow.ShowDialog(this);
            } else {
                mainPanel.SearchBox.Flash(negativeSearchFilter: false);
            }
        }

        public void HandleSettingsButton()
        {
            UsageTracker.Provider.Track("Settings");
            this.OpenDialog<SettingsWindow>();
            OpenNextDialog();
        }

        /// <summary>
        /// The "runas" verb starts the updater elevated. A failed or declined start is logged and
        /// reported with a localized message.
        /// </summary>
        public void LaunchClientUpdater()
        {
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Shared.Config.UpdaterFilePath) {
                    Verb = "runas"
                });
            } catch (Exception e) {
                Log.WriteLine(e);
                MessageBox.Show("FailedToLaunchUpdaterMessage".Localized());
            }
        }

        /// <summary>
        /// Example: GUID "g1" from the Expert view navigates the current view to
        /// javascript:addExternalVariant("g1","EXPERTSYSTEM"). Any other source, including null,
        /// sends "GENERAL".
        /// </summary>
        private void openExternalVariant(string productGuid, NavigationSource? navigationSource)
        {
            var type = navigationSource == NavigationSource.Expert
                     ? "EXPERTSYSTEM"
                     : "GENERAL";
            var js = "javascript:addExternalVariant(\"" + productGuid + "\",\"" + type + "\")";
            Navigate(js);
        }

        /// <summary>
        /// A confirmation is asked only while the Order view is current. Choosing Cancel sets
        /// Cancel on the closing event, so the window stays open.
        /// </summary>
        private void ShutdownApplication(System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            if (webBrowserOrder != null && GetCurrentWebControl() == webBrowserOrder) {
                Log.WriteLine("current webview is bestellfix. Asking to proceed.");
                string title = "AppClosingDialogTitle".Localized();
                string message = "AppClosingDialogMessage".Localized();

                var result = System.Windows.MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                switch(result)
                {
                    case MessageBoxResult.OK:
                        Log.WriteLine("current webview is bestellfix. proceeding with shutdown.");
                        break;
                    case MessageBoxResult.Cancel:
                        cancelEventArgs.Cancel = true;
                        Log.WriteLine("current webview is bestellfix. shutdown aborted by user request.");
                        break;
                }
                return;
            }
            Log.WriteLine("current webview is not bestellfix. Shutting down directly.");
        }

        // Event handlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters here. Instance is set first, the database is initialized before the
            // device id and settings are read, and the web controls exist before the login window,
            // which can navigate to the start page.
            Instance = this;

            FileSystem.ApplyNewFile(Shared.Config.UpdaterFileName);
            Database.Initialize();

            var deviceId = Session.DeviceId;
            Log.WriteLine("device id: " + deviceId);

            var userSettings = Settings.Default;

            // NeedsUpgrade is cleared and saved so that Upgrade, which copies user settings from
            // the previous application version, is not repeated on later starts.
            if (userSettings.NeedsUpgrade) {
                userSettings.Upgrade();
                userSettings.NeedsUpgrade = false;
                userSettings.Save();
            }

            // Stored geometry is applied only after a previous close has saved it, since
            // window_Closing sets WindowDefault to false.
            if (!userSettings.WindowDefault) {
                Left = userSettings.WindowX;
                Top = userSettings.WindowY;
                Width = userSettings.WindowWidth;
                Height = userSettings.WindowHeight;
                WindowState = userSettings.WindowMaximized ? WindowState.Maximized : WindowState.Normal;
            }

            Session.CopyDefaultCredentialsIfAvailableAndNeeded();

            SetupWebBrowser();

            // ShutdownApplication can cancel the close. Once the window has actually closed, the
            // web controls are disposed and WebCore is shut down.
            Closing += (s, cancelEventArgs) =>
            {
                ShutdownApplication(cancelEventArgs);
            };

            Closed += (s, args) =>
            {
                ShutDownWebBrowser();
            };

            UsageTracker.Provider.Track("App_Started");

            // Auto-login is tried only when the last session was logged in and saved credentials
            // exist. A missing stored value counts as false.
            var hasBeenLoggedInBeforeClosingApp = Database.GetGeneralNullableValue<bool>(GeneralValue.Key.HasBeenLoggedInBeforeClosingApp) ?? false;
            var canAttemptAutoLogin = hasBeenLoggedInBeforeClosingApp && Session.SavedCredentialsExist;
            ShowLoginWindow(canAttemptAutoLogin);
        }

        /// <summary>
        /// Saves position, size and maximized state, and marks them as no longer default so
        /// window_Loaded restores them. The tracking queue is then written to disk.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var userSettings = Settings.Default;
            userSettings.WindowX = Left;
            userSettings.WindowY = Top;
            userSettings.WindowWidth = Width;
            userSettings.WindowHeight = Height;
            userSettings.WindowMaximized = WindowState == WindowState.Maximized;
            userSettings.WindowDefault = false;
            userSettings.Save();
            UsageTracker.Provider.EventQueue.Save(FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.TrackingEventQueueFilePath));
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hides all three hosts, then shows the chosen one, so at most one web host is visible.
        /// The hosts must already exist.
        /// </summary>
        public void SetCurrentWebView(WebView current)
        {
            WebView old = CurrentWebView;

            hostNormal.Visibility = System.Windows.Visibility.Hidden;
            hostExpert.Visibility = System.Windows.Visibility.Hidden;
            hostOrder.Visibility = System.Windows.Visibility.Hidden;

            switch (current)
            {
            case WebView.Normal:
                hostNormal.Visibility = System.Windows.Visibility.Visible;
                break;
            case WebView.Expert:
                hostExpert.Visibility = System.Windows.Visibility.Visible;
                break;
            case WebView.Order:
                hostOrder.Visibility = System.Windows.Visibility.Visible;
                break;
            }

            CurrentWebView = current;
            Log.WriteLine("changed webview from " + old + " to " + CurrentWebView);
        }

        /// <summary>
        /// Returns null when CurrentWebView matches none of the three views.
        /// </summary>
        public WindowsFormsHost GetCurrentWebHost()
        {
            switch (CurrentWebView)
            {
            case WebView.Normal:
                return hostNormal;
            case WebView.Expert:
                return hostExpert;
            case WebView.Order:
                return hostOrder;
            }

            return null;
        }

        public WebControl GetCurrentWebControl()
        {
            switch (CurrentWebView)
            {
            case WebView.Normal:
                return webBrowserNormal;
            case WebView.Expert:
                return webBrowserExpert;
            case WebView.Order:
                return webBrowserOrder;
            }

            return null;
        }

        /// <summary>
        /// Clears the web session cache of the current control only.
        /// </summary>
        private void ClearCurrentCache()
        {
            GetCurrentWebControl().WebSession.ClearCache();
        }

        /// <summary>
        /// Loads the start page in the Normal view and hands the Expert and Order controls to
        /// Shared.UIControls for reloading.
        /// </summary>
        public void ReloadWebControls()
        {
            NavigateToStartPage(null);
            Shared.UIControls.reloadWebView(webBrowserExpert);
            Shared.UIControls.reloadWebView(webBrowserOrder);
        }

        /// <summary>
        /// Sets the current control's Source. about:blank hides that host, and any other address
        /// makes it visible again. A relative address makes the Uri constructor throw.
        /// </summary>
        private void Navigate(string source)
        {
            WebControl webBrowser = GetCurrentWebControl();
            WindowsFormsHost webHost = GetCurrentWebHost();

            if (webBrowser != null) {
                webBrowser.Source = new System.Uri(source);
                if (source == "about:blank") {
                    webHost.Visibility = System.Windows.Visibility.Hidden;
                } else if (webHost.Visibility != System.Windows.Visibility.Visible) {
                    webHost.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The ref parameters let one helper fill the caller's control and host fields. Each host
        /// starts hidden until SetCurrentWebView picks it.
        /// </summary>
        private void AddWebView(WebView type, ref WebControl webBrowser, ref WindowsFormsHost host, WebPreferences webPreferences)
        {
            webBrowser = Shared.UIControls.createWebView(type, webPreferences);

            host = new System.Windows.Forms.Integration.WindowsFormsHost();
            host.Child = webBrowser;
            System.Windows.Controls.Grid.SetRow(host, 1);
            grid.Children.Add(host);
            host.Visibility = System.Windows.Visibility.Hidden;

            webBrowser.LoadingFrame += (sender, args) =>
            {
                string address = args.Url.AbsoluteUri;
                // Every frame the control starts loading goes through HandleNavigationStarted,
                // whichever view it belongs to.
                string url = new System.Uri(address).ToString();
                HandleNavigationStarted(url);
            };
            // Every failed frame is logged. Only INTERNET_DISCONNECTED also shows a message box.
            webBrowser.LoadingFrameFailed += (sender, args) =>
            {
                var netError = args.ErrorCode;
                if (netError == NetError.INTERNET_DISCONNECTED) {
                    MessageBox.Show(this, "NoInternetConnectionMessage".Localized());
                }
                Log.WriteLine("web page error: " + netError);
            };
        }

        /// <summary>
        /// WebCore is initialized with verbose logging before any control is created. All three
        /// controls share preferences that allow file-URL pages to read other files, turn web
        /// security off and disable the app cache.
        /// </summary>
        private void SetupWebBrowser()
        {
            WebConfig webConfig = new WebConfig()
            {
                LogLevel = LogLevel.Verbose,
                LogPath = Shared.Config.UserFolderPath + "\\awesomium_log.txt"
            };

            var webPreferences = new WebPreferences
            {
                FileAccessFromFileURL = true,
                WebSecurity = false,
                UniversalAccessFromFileURL = true,
                AppCache = false
            };

            WebCore.Initialize(webConfig);

            // Set up the resource interceptor
            WebCore.Started += (sender, args) =>
            {
                // The resource interceptor is installed when WebCore raises Started.
                WebCore.ResourceInterceptor = new PrinotorResourceInterceptor();
            };

            AddWebView(WebView.Normal, ref webBrowserNormal, ref hostNormal, webPreferences);
            AddWebView(WebView.Expert, ref webBrowserExpert, ref hostExpert, webPreferences);
            AddWebView(WebView.Order, ref webBrowserOrder, ref hostOrder, webPreferences);
        }
        /// <summary>
        /// Disposes each control that exists, then shuts WebCore down last.
        /// </summary>
        private void ShutDownWebBrowser()
        {
            if (webBrowserNormal != null) {
                webBrowserNormal.Dispose();
            }
            if (webBrowserExpert != null) {
                webBrowserExpert.Dispose();
            }
            if (webBrowserOrder != null) {
                webBrowserOrder.Dispose();
            }

            WebCore.Shutdown();
        }

        // The asset mail list and local content controls are shown over the web views.
        private UIElement overlayControl;

        /// <summary>
        /// Only one overlay exists at a time, because any previous one is removed first. The
        /// current web host is hidden because WinForms-hosted content draws over WPF elements in
        /// the same area.
        /// </summary>
        private void ShowOverlayControl(UIElement control)
        {
            CloseOverlayControl();
            GetCurrentWebHost().Visibility = Visibility.Hidden;
            System.Windows.Controls.Grid.SetRow(control, 1);
            grid.Children.Add(control);
            overlayControl = control;
        }

        /// <summary>
        /// Re-applying the current view makes its host visible again after the overlay is removed.
        /// With no overlay open, nothing changes.
        /// </summary>
        private void CloseOverlayControl()
        {
            if (overlayControl != null) {
                grid.Children.Remove(overlayControl);
                overlayControl = null;
                SetCurrentWebView(CurrentWebView);
            }
        }

        /// <summary>
        /// Opens the asset mail list as an overlay in place of the current web view.
        /// </summary>
        public void OpenAssetMailListControl()
        {
            ShowOverlayControl(new AssetMailListControl());
        }

        /// <summary>
        /// Opens the detail overlay for the given mail list, replacing any overlay already shown.
        /// </summary>
        public void OpenAssetMailListDetailControl(AssetMailList assetMailList)
        {
            ShowOverlayControl(new AssetMailListDetailControl { AssetMailList = assetMailList });
        }

        public void closeAssetMailListControl()
        {
            CloseOverlayControl();
        }

        public void CloseCustomLocalContentControl()
        {
            CloseOverlayControl();
        }
    }
}
