// Stand-in for the Awesomium browser engine, which is not rebuilt; written from the callers in this repository.
using System;
using System.Windows.Controls;
using Awesomium.Core;

namespace Awesomium.Windows.Controls
{
    public class WebControl : Control
    {
        public WebControl()
        {
            WebCore.ViewCreated();
        }

        public Uri Source { get; set; }
    }
}
