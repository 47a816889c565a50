// Stand-in for the Awesomium browser engine, which is not rebuilt; written from the callers in this repository.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Awesomium.Core;

namespace Awesomium.Windows.Forms
{
    public class WebControl : Control
    {
        private readonly Dictionary<string, JSObject> globalObjects = new Dictionary<string, JSObject>();
        private Uri source;
        private bool processCreated;

        public WebControl()
        {
            WebCore.ViewCreated();
        }

        public event WebViewEventHandler ProcessCreated;
        public event FrameEventHandler LoadingFrame;
        public event FrameEventHandler LoadingFrameComplete;
        public event EventHandler<LoadingFrameFailedEventArgs> LoadingFrameFailed;
        public event JavascriptMessageEventHandler JavascriptMessage;

        public WebSession WebSession { get; set; } = new WebSession();

        public bool IsDocumentReady { get; private set; }

        /// <summary>Setting it loads the page: ProcessCreated (first time only), LoadingFrame, then LoadingFrameComplete unless the ResourceInterceptor cancels the request.</summary>
        public Uri Source
        {
            get { return source; }
            set
            {
                Uri previous = source;
                source = value;
                if (!processCreated)
                {
                    processCreated = true;
                    ProcessCreated?.Invoke(this, new WebViewEventArgs());
                }
                Load(previous);
            }
        }

        private void Load(Uri previous)
        {
            Uri url = source;
            LoadingFrame?.Invoke(this, new FrameEventArgs(url));
            var request = new ResourceRequest(url);
            WebCore.ResourceInterceptor?.OnRequest(request);
            if (request.Cancelled)
            {
                if (source == url)
                    source = previous;
                return;
            }
            WebSession.Cache.Add(url);
            IsDocumentReady = true;
            LoadingFrameComplete?.Invoke(this, new FrameEventArgs(url));
        }

        public void Reload(bool ignoreCache)
        {
            if (source == null)
                return;
            if (ignoreCache)
                WebSession.Cache.Remove(source);
            Load(source);
        }

        /// <summary>The stand-in runs no script: it writes it to standard output.</summary>
        public void ExecuteJavascript(string script)
        {
            Console.WriteLine(script);
        }

        /// <summary>The view's one global JavaScript object of this name.</summary>
        public JSObject CreateGlobalJavascriptObject(string name)
        {
            JSObject jsObject;
            if (!globalObjects.TryGetValue(name, out jsObject))
                globalObjects[name] = jsObject = new JSObject();
            return jsObject;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
                OnShowContextMenu(new ContextMenuEventArgs());
        }

        /// <summary>Unless handled, the stand-in writes the menu it would show to standard output.</summary>
        protected virtual void OnShowContextMenu(ContextMenuEventArgs e)
        {
            if (!e.Handled)
                Console.WriteLine("context menu: " + source);
        }
    }
}
