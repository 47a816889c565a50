// Stand-in for the Awesomium browser engine, which is not rebuilt; written from the callers in this repository.
using System;
using System.Collections.Generic;

namespace Awesomium.Core
{
    public enum LogLevel
    {
        Verbose
    }

    public enum NetError
    {
        INTERNET_DISCONNECTED
    }

    public enum BindingTarget
    {
        Object
    }

    public class WebConfig
    {
        public LogLevel LogLevel { get; set; }
        public string LogPath { get; set; }
    }

    public class WebPreferences
    {
        public bool FileAccessFromFileURL { get; set; }
        public bool WebSecurity { get; set; }
        public bool UniversalAccessFromFileURL { get; set; }
        public bool AppCache { get; set; }
    }

    public static class WebCore
    {
        private static WebConfig config;
        private static bool started;

        public static event EventHandler Started;

        public static IResourceInterceptor ResourceInterceptor { get; set; }

        public static void Initialize(WebConfig webConfig)
        {
            config = webConfig;
        }

        public static void Shutdown()
        {
            config = null;
            started = false;
            Started = null;
            ResourceInterceptor = null;
        }

        /// <summary>A session for views; the stand-in's sessions keep nothing.</summary>
        public static WebSession CreateWebSession(WebPreferences preferences)
        {
            return new WebSession();
        }

        /// <summary>Called by every new view: the first one after Initialize starts the core.</summary>
        internal static void ViewCreated()
        {
            if (config != null && !started)
            {
                started = true;
                Started?.Invoke(null, EventArgs.Empty);
            }
        }
    }

    public class WebSession
    {
        internal WebSession()
        {
        }

        /// <summary>The stand-in's views load into no cache: there is nothing to clear.</summary>
        public void ClearCache()
        {
        }
    }

    public interface IResourceInterceptor
    {
        bool OnFilterNavigation(NavigationRequest request);
        ResourceResponse OnRequest(ResourceRequest request);
    }

    public class NavigationRequest
    {
    }

    public class ResourceResponse
    {
    }

    public class ResourceRequest
    {
        internal bool Cancelled;

        internal ResourceRequest(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; }

        public void Cancel()
        {
            Cancelled = true;
        }
    }

    public class JSValue
    {
        private readonly object value;

        private JSValue(object value)
        {
            this.value = value;
        }

        public JSValue(string value) : this((object)value)
        {
        }

        public JSValue(JSValue[] value) : this((object)value)
        {
        }

        public bool IsString => value is string;

        public static implicit operator JSValue(bool value) => new JSValue((object)value);

        public static implicit operator JSValue(string value) => new JSValue(value);

        public static explicit operator string(JSValue value) => value == null || value.value == null ? null : value.ToString();

        public override string ToString()
        {
            if (value == null)
                return "null";
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is JSValue[])
                return string.Join<JSValue>(",", (JSValue[])value);
            return (string)value;
        }
    }

    public class JSObject
    {
        private readonly Dictionary<string, Func<object, JavascriptMethodEventArgs, JSValue>> handlers = new Dictionary<string, Func<object, JavascriptMethodEventArgs, JSValue>>();

        public void Bind(string name, bool isAsync, Func<object, JavascriptMethodEventArgs, JSValue> handler)
        {
            handlers[name] = handler;
        }

        public void Bind(string name, BindingTarget target, bool isAsync, Func<object, JavascriptMethodEventArgs, JSValue> handler)
        {
            Bind(name, isAsync, handler);
        }

        /// <summary>What the page does when it calls name(args) on this object: runs the bound handler and returns its value.</summary>
        public JSValue Invoke(string name, params JSValue[] args)
        {
            return handlers[name](this, new JavascriptMethodEventArgs(args));
        }
    }

    public class JavascriptMethodEventArgs : EventArgs
    {
        internal JavascriptMethodEventArgs(JSValue[] arguments)
        {
            Arguments = arguments;
        }

        public JSValue[] Arguments { get; }
    }

    public class JavascriptMessageEventArgs : EventArgs
    {
        public JSValue[] Arguments { get; }
    }

    public class WebViewEventArgs : EventArgs
    {
    }

    public class FrameEventArgs : EventArgs
    {
        internal FrameEventArgs(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; }
    }

    public class LoadingFrameFailedEventArgs : EventArgs
    {
        public NetError ErrorCode { get; }
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void WebViewEventHandler(object sender, WebViewEventArgs e);

    public delegate void FrameEventHandler(object sender, FrameEventArgs e);

    public delegate void JavascriptMessageEventHandler(object sender, JavascriptMessageEventArgs e);
}
