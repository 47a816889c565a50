// Stand-in for the Awesomium browser engine, which is not rebuilt; written from the callers in this repository.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Awesomium.Core;

namespace Awesomium.Windows.Forms
{
    public class WebControl : Control
    {
        private readonly Dictionary<string, JSObject> globalObjects = new Dictionary<string, JSObject>();
        private Uri source;
        private bool processCreated;
        private readonly SynchronizationContext context;

        public WebControl()
        {
            context = SynchronizationContext.Current;
            WebCore.ViewCreated();
        }

        public event WebViewEventHandler ProcessCreated;
        public event FrameEventHandler LoadingFrame;
        public event FrameEventHandler LoadingFrameComplete;
        public event EventHandler<LoadingFrameFailedEventArgs> LoadingFrameFailed;
        public event JavascriptMessageEventHandler JavascriptMessage;

        public WebSession WebSession { get; set; }

        public bool IsDocumentReady { get; private set; }

        /// <summary>Setting it loads the page: ProcessCreated (first time only); after the setter has returned, on the view's thread, LoadingFrame, then LoadingFrameComplete unless the ResourceInterceptor cancels the request. A javascript: address runs as script in the current page.</summary>
        public Uri Source
        {
            get { return source; }
            set
            {
                if (value.Scheme == "javascript")
                {
                    ExecuteJavascript(value.OriginalString.Substring("javascript:".Length));
                    return;
                }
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

        /// <summary>Loads as an engine does: later, through the synchronization context of the thread that created the view.</summary>
        private void Load(Uri previous)
        {
            Uri url = source;
            context.Post(state =>
            {
                LoadingFrame?.Invoke(this, new FrameEventArgs(url));
                var request = new ResourceRequest(url);
                WebCore.ResourceInterceptor?.OnRequest(request);
                if (request.Cancelled)
                {
                    if (source == url)
                        source = previous;
                    return;
                }
                IsDocumentReady = true;
                LoadingFrameComplete?.Invoke(this, new FrameEventArgs(url));
            }, null);
        }

        public void Reload(bool ignoreCache)
        {
            if (source != null)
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
