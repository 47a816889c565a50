/*
 * Sends queued tracking events to the Google Analytics collect endpoint as event hits. The
 * constructor runs the base Initialize, which loads the stored queue and starts sending later,
 * once a device id exists. SendEvent builds one query string per event and reports the outcome
 * through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Util;

namespace BribeRen.UsageTracking
{
    public class GoogleAnalytics : QueuedUsageTracker
    {
       public GoogleAnalytics()
        {
            Initialize();
        }

        public override string ServiceShortNameForLog 
        {
            get { return "GA"; }
        }


        protected override void SendEvent(Event trackingEvent, Action<SendEventResult> resultCallback)
        {
            var hasParameters = (trackingEvent.parameters != null) && (trackingEvent.parameters.Count > 0);
            // Parameters become comma-separated key:value pairs that are escaped and then sent as
            // the event action; an event without parameters sends no action field.
            var parameters = (hasParameters) ? string.Join(",", trackingEvent.parameters.Select( pair => pair.Key + ":" + pair.Value)) : null;
            if (parameters != null)
            {
                parameters = Uri.EscapeDataString(parameters);
                // The escaped text is cut to 500 characters. If that leaves a '%' within the last
                // two characters, the string is cut before it so no partial escape remains: a tail
                // "%2" is removed, while a complete "%2C" has its '%' exactly three from the end
                // and stays.
                if ( parameters.Length > 500 ) parameters = parameters.Substring(0, 500);
                var lastEscape = parameters.LastIndexOf('%');
                if ( lastEscape >= 0 && lastEscape > parameters.Length - 3 ) parameters = parameters.Substring(0, lastEscape);
            }
            var parameterPairs = new Dictionary<string, string> 
            { 
                {"v", "1"},
                {"tid", Shared.Keys.TrackingServiceKey},
                {"cid", DeviceId},
                {"t", "event"},
                {"an", Shared.Config.TrackingServiceAppName.Replace(' ', '_')},
                {"av", Shared.Config.Version},
                {"ec", trackingEvent.name}
            };
            if (parameters != null)
            {
                parameterPairs["ea"] = parameters;
            }
            // The event name is sent as the category and the device id as the client id.
            var query = string.Join("&", parameterPairs.Select(pair => pair.Key + "=" + pair.Value));
            var url = "https://www.google-analytics.com/collect?" + query;
            var method = "POST";
            DLog.WriteLine(string.Format(ServiceShortNameForLog + " {0} {1}", url, method));
            try
            {

                var request = CreateRequest(url, method);
                // Any failure of the request counts as CouldNotSend, which makes the queue requeue
                // the event. The response, if any, is closed after the callback has run.
                request.Send((result, exception) =>
                {
                    if (exception == null)
                    {
                        resultCallback(SendEventResult.Successful);
                    }
                    else
                    {
                        DLog.WriteLine(exception);
                        resultCallback(SendEventResult.CouldNotSend);
                    }
                    if (result != null) result.Close();
                });
            }
            catch (Exception e)
            {
                DLog.WriteLine(e);
                resultCallback(SendEventResult.CouldNotSend);
            }
        }
            
        /// <summary>
        /// The hit carries all its data in the URL, so the POST has an empty body of length zero.
        /// </summary>
        private WebRequest CreateRequest(string url, string method)
        {
            var request = WebRequest.Create(new Uri(url));
            request.Method = method;
            request.ContentLength = 0;
            return request;
        }
    }
}
