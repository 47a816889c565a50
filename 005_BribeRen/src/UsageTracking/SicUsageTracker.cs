/*
 * Reports a subset of tracking events to a statistics service, at the URL passed to the
 * constructor, as JSON posts that carry the session's login data. SendEvent maps five known event
 * names to one statistic record each, and reports every other event as Ignored, which the queued
 * base class drops without sending. A request counts as sent only when it ends with HTTP 200;
 * anything else returns CouldNotSend, and the base class requeues the event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Util;

namespace BribeRen.UsageTracking
{
    public class SicUsageTracker : QueuedUsageTracker
    {
        protected string url;

        private static string PlatformVersion {
            get
            {
                return Environment.OSVersion.ToString();
            }
        }

        const string Platform = "windows_desktop_app";

        public SicUsageTracker(string url)
        {
            // The URL is stored before Initialize, because Initialize may start sending through
            // its fingerprint callback.
            this.url = url;
            Initialize();
        }

        public override string ServiceShortNameForLog
        {
            get { return "SIC-UT"; }
        }

        protected override void SendEvent(Event trackingEvent, Action<SendEventResult> resultCallback)
        {
            // Every statistic uses the send time rather than the event's creation time, with value
            // 1 and a null subtype.
            var statistic = new Dictionary<string, object>
            {
                {"date", DateTime.Now},
                {"value", 1},
                {"subtype", null}
            };

            if (trackingEvent.name == "App_Started")
            {
                statistic["type"] = "Appstart";
            }
            else if (trackingEvent.name == "Show_Asset")
            {
                statistic["type"] = "View";
                statistic["reference"] = "Asset";
                // The id parameter is read with "0" as the fallback text and then parsed to an
                // integer; for example, id "42" gives reference_id 42.
                statistic["reference_id"] = trackingEvent.parameters.GetOrDefault("id", "0").ParseInt32OrDefault();
            }
            else if (trackingEvent.name == "Show_Product_Category")
            {
                statistic["type"] = "View";
                statistic["reference"] = "ProductCategory";
                statistic["reference_id"] = trackingEvent.parameters.GetOrDefault("id", "0").ParseInt32OrDefault();
            }
            else if (trackingEvent.name == "Show_Product")
            {
                statistic["type"] = "View";
                statistic["reference"] = "Product";
                statistic["reference_id"] = trackingEvent.parameters.GetOrDefault("id", "0").ParseInt32OrDefault();
            }
            else if (trackingEvent.name == "Search")
            {
                statistic["type"] = "SearchTerm";
                // Search sends the term text itself as the reference, or an empty string when the
                // term is absent.
                statistic["reference"] = trackingEvent.parameters.GetOrDefault("term", "");
            }

            else
            {
                // Any other event name is not sent, and Ignored makes the base class drop it and
                // move on.
                DLog.WriteLine(ServiceShortNameForLog + " " + trackingEvent.name + " event ignored.");
                resultCallback(SendEventResult.Ignored);
                return;
            }

            var statistics = new List<Dictionary<string, object>> { statistic };

            // Each request carries a single-element statistics list together with the credentials,
            // platform, version and device data.
            var requestObject = new Dictionary<string, object>
            {
                {"username", Session.User},
                {"password", Session.Password},
                {"platform", Platform},
                {"platform_version", PlatformVersion},
                {"app_version", Shared.Config.VersionSemVer},
                {"device_id", Session.DeviceId},
                {"statistics", statistics}
            };

            var requestPayload = Json.Serialize(requestObject);

            // The log copy is a separate dictionary, so masking the password there leaves the real
            // value in the payload.
            var logObject = new Dictionary<string, object>(requestObject);
            logObject["password"] = "***";
            DLog.WriteLine(string.Format(ServiceShortNameForLog + " {0} {1} {2}", url, "POST", Environment.NewLine + Json.Serialize(logObject)));

            try
            {
                var request = WebRequest.Create(new Uri(url));
                request.Method = "POST";
                // The timeout is 10000 milliseconds, that is, ten seconds.
                request.Timeout = 10000;
                request.ContentType = "application/json";
                if (requestPayload != null)
                {
                    request.WriteRequestString(requestPayload);
                }
                request.Send((response, exception) =>
                {
                    if (exception == null)
                    {
                        var rp = response as HttpWebResponse;
                        // Only an HttpWebResponse with status 200 counts as success; any other
                        // response is CouldNotSend and leads to a retry.
                        var success = (rp != null) && (rp.StatusCode == HttpStatusCode.OK);
                        resultCallback(success ? SendEventResult.Successful : SendEventResult.CouldNotSend);
                    }
                    else
                    {
                        DLog.WriteLine(exception);
                        resultCallback(SendEventResult.CouldNotSend);
                    }
                    if (response != null) response.Close();
                });
            }
            catch (Exception e)
            {
                DLog.WriteLine(e);
                resultCallback(SendEventResult.CouldNotSend);
            }
        }
    }
}
