/*
 * Cancels any browser resource request whose URL query string contains a blacklisted keyword.
 */
using System;
using Awesomium.Core;
using System.Windows;
using System.Linq;
using Util;
using Newtonsoft.Json;
using Ionic.Zip;
using BribeRen.Model;

namespace BribeRen.UI
{
	public class PrinotorResourceInterceptor : IResourceInterceptor
	{
		#region IResourceInterceptor implementation

		private static string[] blacklistedQueryKeywords = new string[] { "function=" };

		public bool OnFilterNavigation (NavigationRequest request)
		{
			return false;
		}

		public ResourceResponse OnRequest(ResourceRequest request)
		{
			var uri = request.Url;

			var query = MainWindow.QueryFromUrlString(uri.AbsoluteUri);

			// This is a plain substring match, so a query such as "a=1&function=x" is cancelled.
			// Returning null afterwards leaves the request to the browser's default handling.
			if (!query.IsNullOrWhiteSpace() && blacklistedQueryKeywords.Any(query.Contains)) {
				request.Cancel();
			}

			return null;
		}

		#endregion
	}
}
