using System;
using System.Collections.Specialized;
using System.Linq;

namespace Util
{
    public static class UriWithArguments
    {
        public static Uri Uri(string uri, NameValueCollection arguments, bool httpEncoding)
        {
            Func<string, string> value = name => arguments[name];

            Func<string, string> encode = s => httpEncoding ? System.Uri.EscapeDataString(s) : s;

            var queryParameters = arguments.AllKeys.Where(key => !String.IsNullOrWhiteSpace(value(key)))
                                                   .Select(key => String.Format("{0}={1}", encode(key), encode(arguments[key])));

            var queryString = String.Join("&", queryParameters);

            var builder = new UriBuilder(uri) { Query = queryString };
            return builder.Uri;
        }
    }
}
