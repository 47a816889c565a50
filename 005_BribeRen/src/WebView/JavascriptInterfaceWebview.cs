/*
 * Base WebControl whose constructor calls the abstract SetupJavascriptBinding, so each subclass's
 * override runs before that subclass's own constructor body.
 */
using Awesomium.Windows.Forms;

namespace BribeRen.WebView
{
    public abstract class JavascriptInterfaceWebview : WebControl
    {
        public abstract void SetupJavascriptBinding();

        public JavascriptInterfaceWebview()
        {
            SetupJavascriptBinding();
        }
    }
}
