/*
 * Web view that shows the expert system's local index.html and gives its JavaScript a global
 * ExpertSystem object. The object is created when the ProcessCreated event fires, and only
 * decryptDataArray and isLocalExpertSystem are bound to it. Decryption goes through
 * ExpertCryptography.Instance, so it uses the key of the current user.
 */
using Awesomium.Core;
using BribeRen;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotor.Expertensystem
{
    public class ExpertWebview : JavascriptInterfaceWebview
    {
        /// <summary>
        /// Returns null when index.html is missing from the configured folder.
        /// </summary>
        public override string ClientPage
        {
            get
            {
                string pagePath = Path.Combine(Shared.Config.HtmlExpertSystemFolderPath, "index.html");
                if (!new FileInfo(pagePath).Exists)
                    return null;

                return pagePath;
            }
        }

        public ExpertWebview() : base()
        {
        }
        #region Javascript Bindings
        public override void setupJavascriptBinding()
        {
            ProcessCreated += delegate(object sender, WebViewEventArgs e)
            {
                var expertSystemObject = CreateGlobalJavascriptObject("ExpertSystem");

                expertSystemObject.Bind("decryptDataArray", BindingTarget.Object, false, decryptDataArray);
                expertSystemObject.Bind("isLocalExpertSystem", BindingTarget.Object, false, isLocalExpertSystem);
            };
            
        }


        //  Java Script Call
        public JSValue decryptData(object sender, JavascriptMethodEventArgs e)
        {

            // OfType keeps only string arguments. Other values are dropped, so the results may not
            // line up with the argument positions.
            string[] encdata = e.Arguments.OfType<string>().ToArray();

            string[] decData = ExpertCryptography.Instance.decryptStrings(encdata);

            JSValue[] decDataJS = System.Array.ConvertAll(decData, x => new JSValue(x));

            return new JSValue(decDataJS);
        }

        //  Java Script Call
        public JSValue decryptSingleData(object sender, JavascriptMethodEventArgs e)
        {

            string encdata = (string)e.Arguments[0];

            // The string result becomes a JSValue through implicit conversion.
            return ExpertCryptography.Instance.decryptString(encdata);
        }

        /// <summary>
        /// Expects its first argument to be a JSON array string. It returns a JSON object that maps
        /// each distinct non-null ciphertext to its plaintext. For example, ["X","X",null] becomes
        /// {"X":"…"}, with X decrypted once.
        /// </summary>
        public JSValue decryptDataArray(object sender, JavascriptMethodEventArgs e)
        {

            string element = (string)e.Arguments[0];


            List<string> encStrings = Json.Deserialize<List<string>>(element);
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach(string str in encStrings)
            {
                if (str != null && !dictionary.ContainsKey(str))
                {
                    dictionary.Add(str, ExpertCryptography.Instance.decryptString(str));
                }
            }
            return Json.Serialize(dictionary);
        }

        public JSValue isLocalExpertSystem(object sender, JavascriptMethodEventArgs e)
        {
            // Always reports false.
            return false;
        }
        #endregion Javascript Bindings
    }
}
