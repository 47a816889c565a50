using Awesomium.Core;
using Awesomium.Windows.Forms;
using BribeRen.UI;
using Prinotor.Bestellfix;
using Prinotor.Expertensystem;

namespace BribeRen.UIControls
{
    /// <summary>
    /// Creates the brand's controls: the main panel and the three web views of the main window.
    /// </summary>
    public class UIControls
    {
        private IMainPanel mainPanel;

        public virtual IMainPanel MainPanel
        {
            get { return mainPanel ?? (mainPanel = new UI.MainPanel()); }
        }

        public virtual WebControl createWebView(UI.WebView type, WebPreferences webPreferences)
        {
            WebControl webView;
            switch (type)
            {
            case UI.WebView.Expert:
                webView = new ExpertWebview();
                break;
            case UI.WebView.Order:
                webView = new BestellfixWebview();
                break;
            default:
                webView = new WebControl();
                break;
            }
            webView.WebSession = WebCore.CreateWebSession(webPreferences);
            return webView;
        }

        public virtual void reloadWebView(WebControl webView)
        {
            var clientView = webView as JavascriptInterfaceWebview;
            if (clientView != null)
            {
                clientView.ReloadClientPage(true);
            }
            else
            {
                webView.Reload(true);
            }
        }
    }
}
