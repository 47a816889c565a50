/*
 * Builds a mailto URI from the recipient, subject and body, treating null parts as empty. It logs
 * the URI through Log, then starts a process whose file name is that URI.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;

namespace Util
{
	public static class Email
	{
		public static void OpenMailForm(string to, string subject, string body)
		{
			var arguments = new NameValueCollection
			{
				{ "subject", subject ?? string.Empty },
				{ "body", body ?? string.Empty }
			};

			var uri = UriWithArguments.Uri(string.Format("mailto:{0}?", to ?? string.Empty), arguments, false)
				.ToString();

			Log.WriteLine(uri);

			using (var process = new Process { StartInfo = { FileName = uri } })
			{
				process.Start();
			}
		}
	}
}
