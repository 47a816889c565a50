/*
 * Hosts a local HTML page in a web view and exposes a global JavaScript object named Client whose
 * methods the page calls. Synchronous methods read and write local data through DatabaseAdapter
 * and return the result directly. Request methods check their arguments, start work through
 * BestellfixNativeCommunicator, return true or false at once, and later report the outcome by
 * running the JavaScript function whose name the page passed in. Binding happens in a one-shot
 * ProcessCreated handler, so setupJavascriptBinding has to subscribe before the web view raises
 * that event. PDF requests download into per-kind folders under the data folder and then open the
 * file in the main window.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Awesomium.Core;
using Awesomium.Windows.Forms;
using Newtonsoft.Json;
using BribeRen;
using BribeRen.UI;
using Util;


namespace Prinotor.Bestellfix
{    
    /// <summary>
    /// Overrides ClientPage to point at the bundled page and setupJavascriptBinding to register
    /// every Client method; all handlers are private members of the region below.
    /// </summary>
    public class BestellfixWebview : BribeRen.JavascriptInterfaceWebview
    {
        /// <summary>
        /// Print downloads live in a "print" subfolder of the data folder; openBestellfixPDF fills
        /// the {0} in the file template with a slot index, so slot 2 becomes print_pdf_2.pdf.
        /// </summary>
        private static string printPDFBaseFolderPath = Path.Combine(BribeRen.Shared.Config.DataBestellfixFolderPath, "print");
        private static string printPDFBaseFilePath = Path.Combine(printPDFBaseFolderPath, "print_pdf_{0}.pdf");
        
        /// <summary>
        /// Attachment downloads use the same scheme in an "attachments" subfolder, so the two kinds
        /// never delete or overwrite each other's files.
        /// </summary>
        private static string attachmentPDFBaseFolderPath = Path.Combine(BribeRen.Shared.Config.DataBestellfixFolderPath, "attachments");
        private static string attachmentPDFBaseFilePath = Path.Combine(attachmentPDFBaseFolderPath, "attachment_pdf_{0}.pdf");
        
        /// <summary>
        /// Returns the full path to index.html only when that file exists on disk, and null
        /// otherwise, so a missing page shows up as null rather than as a path that would fail to
        /// load.
        /// </summary>
        public override string ClientPage
        {
            get
            {
                string path =Path.Combine(Shared.Config.HtmlBestellfixFolderPath, "index.html");
                FileInfo file = new FileInfo(path);
                if (!file.Exists)
                {
                    return null;
                }
                else
                {
                    return path;
                }
            }
        }
        public BestellfixWebview()
        {
        }

        

		public override void setupJavascriptBinding()
		{
            // Marks every key as an input key, so WinForms delivers keys such as Tab and the
            // arrows to the web view instead of using them for dialog navigation.
            this.PreviewKeyDown += (sender, previewEvent) =>
            {
                previewEvent.IsInputKey = true;
            };

			// Assigned null first so the lambda below can refer to its own variable and
			// unsubscribe itself; C# rejects a lambda that reads a variable not yet definitely
			// assigned.
			WebViewEventHandler OnWebViewProcessCreated = null;
            OnWebViewProcessCreated = (sender, e) =>
			{
				// Unsubscribing on the first call means the Client object is built and bound once,
				// even if ProcessCreated is raised again later.
				ProcessCreated -= OnWebViewProcessCreated;
                // Each Bind maps a JavaScript method name to the handler of the same name below,
                // so a rename on either side has to be matched on the other.
                JSObject bestellfixObject = CreateGlobalJavascriptObject("Client");
                bestellfixObject.Bind("insertOrderListData", false, insertOrderListData);
                bestellfixObject.Bind("updateOrderListData", false, updateOrderListData);
                bestellfixObject.Bind("insertUpdateOrderListData", false, insertUpdateOrderListData);
                bestellfixObject.Bind("deleteOrderListData", false, deleteOrderListData);
                bestellfixObject.Bind("getOrderListData", false, getOrderListData);
                bestellfixObject.Bind("getAuthenticateUser", false, getAuthenticateUser);
                bestellfixObject.Bind("getUUID", false, getUUID);
                bestellfixObject.Bind("getNativePath", false, getNativePath);
                bestellfixObject.Bind("getAppConfiguration", false, getAppConfiguration);
                bestellfixObject.Bind("setLastFullSyncDate", false, setLastFullSyncDate);
                bestellfixObject.Bind("getLastFullSyncDate", false, getLastFullSyncDate);
                bestellfixObject.Bind("requestPrintPDF", false, requestPrintPDF);
                bestellfixObject.Bind("openAttachmentItem", false, openAttachmentItem);
                bestellfixObject.Bind("openPrintPDF", false, openPrintPDF);
                bestellfixObject.Bind("isInternetConnectionAvailable", false, isInternetConnectionAvailable);
                bestellfixObject.Bind("getVipNumber", false, getVipNumber);
                bestellfixObject.Bind("renewToken", false, renewToken);
                bestellfixObject.Bind("requestDataBackup", false, requestDataBackup);
                bestellfixObject.Bind("syncProcesses", false, syncProcesses);
                bestellfixObject.Bind("order", false, order);
                bestellfixObject.Bind("orderCancel", false, orderCancel);
                bestellfixObject.Bind("orderRequestCustomColorPriceCalculation", false, orderRequestCustomColorPriceCalculation);
                bestellfixObject.Bind("processArchive", false, processArchive);
                bestellfixObject.Bind("processCopy", false, processCopy);
                bestellfixObject.Bind("changeOrderType", false, changeOrderType);
                bestellfixObject.Bind("openExternalBrowser", false, openExternalBrowser);
                bestellfixObject.Bind("setBestellfixSettings", false, setBestellfixSettings);
                bestellfixObject.Bind("getBestellfixSettings", false, getBestellfixSettings);
            };
			base.ProcessCreated += OnWebViewProcessCreated;


            // Writes the first argument of every console message from the page to the log at level
            // 0.
            JavascriptMessage += (sender, e) =>
			{
                JSValue message = e.Arguments[0];
                Log.WriteLine(message.ToString(), 0);
			};
		}


        #region BestellfixWebview Frontend APIs

        /// <summary>
        /// Returns false without touching the database when the page passes null; otherwise it
        /// returns whatever the adapter reports, converted to a JavaScript boolean.
        /// </summary>
        JSValue insertOrderListData(object sender, JavascriptMethodEventArgs e){

             JSValue orderData = e.Arguments[0];
            bool success = false;
            if(orderData != null) {
                success = DatabaseAdapter.InsertOrderListData(orderData);
            }

            return success;
        } 

        /// <summary>
        /// Same contract as insertOrderListData, but it routes to the adapter's update operation.
        /// </summary>
        JSValue updateOrderListData(object sender, JavascriptMethodEventArgs e){

            JSValue orderData = e.Arguments[0];
            bool success = false;
            if(orderData != null) {
                success = DatabaseAdapter.UpdateOrderListData(orderData);
            }

            return success;
        }

        /// <summary>
        /// Same contract again; it hands the data to the adapter's combined insert-or-update call.
        /// </summary>
        JSValue insertUpdateOrderListData(object sender, JavascriptMethodEventArgs e){

            JSValue orderData = e.Arguments[0];
            bool success = false;
            if(orderData != null) {
                success = DatabaseAdapter.insertUpdateOrderListData(orderData);
            }

            return success;
        } 

        /// <summary>
        /// Takes the record's internal ID as a string and returns false without calling the adapter
        /// when that ID is null.
        /// </summary>
        JSValue deleteOrderListData(object sender, JavascriptMethodEventArgs e){

            string internalID = (string)e.Arguments[0];
            var success = false;
            if(internalID != null) {
                success = DatabaseAdapter.deleteOrderListData(internalID);
            }

            return success;
        }

        /// <summary>
        /// Passes the adapter's stored order list straight through to the page with no filtering or
        /// checks.
        /// </summary>
        JSValue getOrderListData(object sender, JavascriptMethodEventArgs e){

            return DatabaseAdapter.getOrderListData();
        }
        /// <summary>
        /// Returns the stored authenticated-user data unchanged; getVipNumber parses the same value
        /// as JSON.
        /// </summary>
        JSValue getAuthenticateUser(object sender, JavascriptMethodEventArgs e){

            return DatabaseAdapter.getAuthenticateUser();
        }

        // The VIP number comes with the authenticated user's data; "" when it has none.
        JSValue getVipNumber(object sender, JavascriptMethodEventArgs e){

            var authenticatedUser = BribeRen.Json.Deserialize<Newtonsoft.Json.Linq.JObject>(DatabaseAdapter.getAuthenticateUser());
            // With Newtonsoft, a missing "VipNummer" key yields a null token and casts to a null
            // string, so an absent key and an absent user both end up as "".
            string vipNumber = authenticatedUser == null ? null : (string)authenticatedUser["VipNummer"];
            return vipNumber ?? "";
        }

        JSValue getUUID(object sender, JavascriptMethodEventArgs e){

            // The value is derived from Device.GenerateFingerPrint through ToMD5 rather than
            // generated at random for each call.
            return Device.GenerateFingerPrint().ToMD5();
        }


        JSValue getNativePath(object sender, JavascriptMethodEventArgs e){

            // Gives the page the data folder root, the same root under which the print and
            // attachments folders sit.
            return Shared.Config.DataBestellfixFolderPath;
        }

        JSValue getAppConfiguration(object sender, JavascriptMethodEventArgs e){
            return BribeRen.Shared.Config.GetAppConfiguration();
        }

        /// <summary>
        /// Stores the timestamp string as given, without parsing it. True only says that a non-null
        /// value was handed to the adapter.
        /// </summary>
        JSValue setLastFullSyncDate(object sender, JavascriptMethodEventArgs e){
            string timestamp = (string)e.Arguments[0];
            bool success = false;
            if(timestamp != null){
                DatabaseAdapter.setLastFullSyncDate(timestamp);
                success = true;
            }
            return success;
        }

        JSValue getLastFullSyncDate(object sender, JavascriptMethodEventArgs e){
            // A missing date becomes "" so the page always receives a string.
            string last_updated = DatabaseAdapter.getLastFullSyncDate() ?? "";


            return last_updated;
        }

        /// <summary>
        /// Returns false at once when the URL, the callback name or the session token is null.
        /// Otherwise it starts the request and returns true, and the callback later receives true
        /// or false; for a callback named onPrint, that runs "onPrint(true);".
        /// </summary>
        JSValue requestPrintPDF(object sender, JavascriptMethodEventArgs e){
            string url = (string)e.Arguments[0];
            string callback = (string)e.Arguments[1];
            string token = BribeRen.Session.BestellfixToken;
            if(url == null){
                return false;
            }
            if(callback == null){
                return false;
            }
            if(token == null){
                return false;
            }
            Action<BestellfixNativeRequestResult> syncPdfResult = (result) => {
                if(result != BestellfixNativeRequestResult.Successful) {
                    ExecuteJavascript (callback + "(false);");
                    return;
                }
                ExecuteJavascript( callback + "(true);");
            };
            BestellfixNativeCommunicator.RequestPrintPdf(url, token, syncPdfResult);
            return true;
        }

        /// <summary>
        /// Opens an attachment by downloading it into the attachments folder through the shared PDF
        /// routine.
        /// </summary>
        private JSValue openAttachmentItem(object sender, JavascriptMethodEventArgs e)
        {
            return openBestellfixPDF(attachmentPDFBaseFolderPath, attachmentPDFBaseFilePath, e);
        }

        /// <summary>
        /// Same routine as openAttachmentItem, but it uses the print folder and file names.
        /// </summary>
        private JSValue openPrintPDF(object sender, JavascriptMethodEventArgs e)
        {
            return openBestellfixPDF(printPDFBaseFolderPath, printPDFBaseFilePath, e);
        }

        private JSValue isInternetConnectionAvailable(object sender, JavascriptMethodEventArgs e){
            bool internetIsAvailable = InternetAvailability.InternetIsAvailable();
            return internetIsAvailable;
        }


        /// <summary>
        /// The callback name is used without a null check; the return value tells the page whether
        /// the renewal request started, and the outcome arrives later as callback(true) or
        /// callback(false).
        /// </summary>
        private JSValue renewToken(object sender, JavascriptMethodEventArgs e){
            string callback = (string)e.Arguments[0];
            Action<BestellfixNativeRequestResult> onResult = (resultEnum) => {
                if(resultEnum != BestellfixNativeRequestResult.Successful) {
                    ExecuteJavascript(string.Format("{0}(false);", callback));
                    return;
                } 
                ExecuteJavascript(string.Format("{0}(true);", callback));


            };
            bool requestStarted = BestellfixNativeCommunicator.requestRenewToken(onResult);
            return requestStarted;
        }

        /// <summary>
        /// JsonConvert.ToString turns the error text into a quoted JavaScript string literal, and
        /// null becomes "". A failure with message Timeout therefore runs cb(false, "Timeout");.
        /// </summary>
        private JSValue requestDataBackup(object sender, JavascriptMethodEventArgs e){
            string userEmail = (string)e.Arguments[0];
            string callback = (string)e.Arguments[1];
            Action<BestellfixNativeRequestResult,string> onResult = (resultEnum, errorMessage) => {
                if(resultEnum != BestellfixNativeRequestResult.Successful) {
                    ExecuteJavascript(string.Format("{0}(false, {1});", callback, JsonConvert.ToString(errorMessage ?? "")));
                    return;
                } 
                ExecuteJavascript(string.Format("{0}(true);", callback ));
            };
            bool requestStarted = BestellfixNativeCommunicator.requestDataBackup(userEmail, onResult);
            return requestStarted;
        }

        /// <summary>
        /// The callback receives success, the HTTP status code and the response body. The body is
        /// inserted as raw script, so it must be a valid JavaScript expression such as JSON; status
        /// 200 with body {"a":1} runs cb(true,200,{"a":1});, and an empty body becomes null.
        /// </summary>
        private JSValue syncProcesses(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                if(result != BestellfixNativeRequestResult.Successful) {
                    ExecuteJavascript(string.Format("{0}(false,{1},null);", callback, statusCode));
                    return;
                } 
                ExecuteJavascript(string.Format("{0}(true,{1},{2});", callback, statusCode ,string.IsNullOrEmpty(originalResponse) ? "null" : originalResponse));
            };
            BestellfixNativeCommunicator.syncProcesses(url,token,returnValue);
            return true;
        }

        /// <summary>
        /// The callback receives two arguments; the status code is not passed on. A non-empty
        /// response goes in as raw script, while an empty or null one becomes the quoted string
        /// "null", e.g. cb(false,"null");.
        /// </summary>
        private JSValue order(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.order(url,token,returnValue);
            return true;
        }

        /// <summary>
        /// Same callback shape as order, with the request sent through orderCancel.
        /// </summary>
        private JSValue orderCancel(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.orderCancel(url,token,returnValue);
            return true;
        }

        /// <summary>
        /// Same callback shape as order, with the request sent to the custom colour price
        /// calculation.
        /// </summary>
        private JSValue orderRequestCustomColorPriceCalculation(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.orderRequestCustomColorPriceCalculation(url,token,returnValue);
            return true;
        }

        /// <summary>
        /// Same callback shape as order, with the request sent through processArchive.
        /// </summary>
        private JSValue processArchive(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.processArchive(url,token,returnValue);
            return true;
        }

        /// <summary>
        /// Same callback shape as order, with the request sent through processCopy.
        /// </summary>
        private JSValue processCopy(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.processCopy(url,token,returnValue);
            return true;
        }
        
        /// <summary>
        /// Same callback shape as order, with the request sent through changeOrderType.
        /// </summary>
        private JSValue changeOrderType(object sender, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            Action<BestellfixNativeRequestResult,string, int> returnValue = (result, originalResponse, statusCode) => {
                string resultString = result == BestellfixNativeRequestResult.Successful ? "true" : "false";
                string command;
                if(originalResponse == null || originalResponse == ""){
                    command = string.Format("{0}({1},\"{2}\");", callback, resultString ,"null");
                }else{
                    command = string.Format("{0}({1},{2});", callback, resultString ,originalResponse);
                }
                ExecuteJavascript(command);
            };
            BestellfixNativeCommunicator.changeOrderType(url, token, returnValue);
            return true;
        }

        /// <summary>
        /// A null or empty URL does nothing and returns true. A URL that is not absolute, or whose
        /// scheme is not http or https, returns false. Once Process.Start has been tried, the
        /// method returns true even if opening failed, after logging the error and showing a
        /// message.
        /// </summary>
        private JSValue openExternalBrowser(object sender, JavascriptMethodEventArgs e){
            string url = (string)e.Arguments[0];

            if(url != null && url != "") {
                Uri uri;
                if(!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)){
                    return false;
                }
                try {
                    // With a URL as its argument, Process.Start asks the Windows shell to open it
                    // with the registered handler, usually the default browser.
                    Process.Start(url);
                } catch(Win32Exception win32Exception){
                    Log.WriteLine(win32Exception, 0);
                    // Only this exact error code shows the "standardBrowserMissing" text; every
                    // other Win32 failure, and any other exception, shows the generic
                    // "externalUrlOpenFailed" text with the URL filled in.
                    if(win32Exception.ErrorCode == -2147467259){
                        MessageBox.Show(this, string.Format(StringLocalization.Localized("standardBrowserMissing"), url));
                    }else{
                        MessageBox.Show(this, string.Format(StringLocalization.Localized("externalUrlOpenFailed"), url));
                    }
                } catch(Exception exception){
                    Log.WriteLine(exception, 0);
                    MessageBox.Show(this, string.Format(StringLocalization.Localized("externalUrlOpenFailed"), url));
                }
            }

            return true;
        }
        
        /// <summary>
        /// Stores the settings string unchanged; null or empty is refused with false, and the
        /// adapter is not called.
        /// </summary>
        private JSValue setBestellfixSettings(object sender, JavascriptMethodEventArgs e){
            string settingsString = (string)e.Arguments[0];
            if(settingsString != null && settingsString != "") {
                DatabaseAdapter.setBestellfixSettings(settingsString);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns the stored settings unchanged, as setBestellfixSettings saved them.
        /// </summary>
        private JSValue getBestellfixSettings(object sender, JavascriptMethodEventArgs e){
            return DatabaseAdapter.getBestellfixSettings();
        }


        /// <summary>
        /// Checks the request, clears the target folder, picks a free file name, then downloads
        /// into that file and opens it once the download reports success.
        /// </summary>
        private bool openBestellfixPDF(string baseFolderPath, string baseFilePath, JavascriptMethodEventArgs e){
            string url;
            string callback;
            string token;
            bool validRequest = validateRequest(e, out url, out callback, out token);
            if(!validRequest){
                return false;
            }
            // Creates the folder if needed, so the listing and the download below have a directory
            // to work in.
            FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(baseFolderPath);
            DirectoryInfo dir = new DirectoryInfo(baseFolderPath);
            // Deletes every earlier download that no other process holds open; a file still open
            // in a viewer stays in place.
            foreach (FileInfo fileInfo in dir.GetFiles()){
                if(!this.IsFileLocked(fileInfo)){
                    fileInfo.Delete ();
                }
            }
            // Looks for the first slot whose file is not both present and locked. Because the
            // unlocked files were just deleted, this is slot 0 unless print_pdf_0 is still open;
            // if slots 0 and 1 are locked, the loop stops at 2.
            int position = 0;
            string targetFile = string.Format(baseFilePath,position);
            FileInfo fileExists = new FileInfo(targetFile);
            // Exists is checked first so IsFileLocked is never called for a missing file, which it
            // would report as locked.
            while(fileExists.Exists && IsFileLocked(fileExists)){
                position++;
                targetFile = string.Format(baseFilePath,position);
                fileExists = new FileInfo(targetFile);
            }
            // The callback reports success only if the request succeeded and the file actually
            // exists on disk. On success, the page is told true before the main window navigates
            // to the PDF.
            Action<BestellfixNativeRequestResult> onRequestResult = (result) => {
                FileInfo targetFileInfo = new FileInfo(targetFile);
                bool targetExists = targetFileInfo.Exists;
                if (result != BestellfixNativeRequestResult.Successful || !targetExists) {
                    ExecuteJavascript (callback + "(false);");
                    return;
                } else {
                    ExecuteJavascript (callback + "(true);");
                    MainWindow.Instance.NavigateToFile(targetFile);
                }
            };
            BestellfixNativeCommunicator.DownloadPrintPdf(url,token,targetFile, onRequestResult);
            return true;
        }

        /// <summary>
        /// Reads the URL from argument 0, the callback name from argument 1 and the token from the
        /// session. It returns false if any of them is null, and all three out values are set
        /// before any return.
        /// </summary>
        private bool validateRequest(JavascriptMethodEventArgs e, out string url, out string callback, out string token){
            url = (string)e.Arguments[0];
            callback = (string)e.Arguments[1];
            token = BribeRen.Session.BestellfixToken;
            if(url==null){
                return false;
            }
            if(callback==null){
                return false;
            }
            if(token==null){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to open the file for exclusive reading. Any IOException counts as locked,
        /// including FileNotFoundException for a missing file, while other exceptions such as
        /// UnauthorizedAccessException are not caught. The finally block closes a stream that did
        /// open, so the check itself leaves nothing locked.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            
            try{
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None );
            } catch (IOException) {
                return true;
            } finally {
                if (stream != null)
                    stream.Close();
            }
            
            return false;
        }





        #endregion // BestellfixWebview Frontend APIs

    }
}
