/*
 * Holds one tracking event and converts it to and from a single text line for the persisted queue.
 * The line has three colon-separated Base64 fields: the name, the JSON-serialized creation time,
 * and the parameters joined as key=value pairs separated by semicolons. Parsing is lenient, so a
 * malformed line still yields an event with default values instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util;
using System.Text;

namespace BribeRen.UsageTracking
{
    /// <summary>
    /// Event für Tracking.
    /// </summary>
    public struct Event
    {
        public DateTime creationTime;
        public string name;
        public Dictionary<string, string> parameters;

        public Event(string name, Dictionary<string, string> parameters, DateTime creationTime)
        {
            this.name = name;
            this.parameters = parameters;
            this.creationTime = creationTime;
        }

        /// <summary>
        /// Starts from name "-", DateTime.MinValue and an empty dictionary, and overwrites each one
        /// only when its field is present and decodes. Any exception is logged and keeps whatever
        /// was parsed so far. A line with fewer than three fields keeps all defaults, and its
        /// MinValue time makes EventQueue treat the event as expired.
        /// </summary>
        public Event(string serializedEvent)
        {
            name = "-";
            creationTime = DateTime.MinValue;
            parameters = new Dictionary<string, string>();
            if (serializedEvent != null && serializedEvent.Length >= 1)
            {
                try
                {
                    string[] components = serializedEvent.Split(new[] { ":" }, StringSplitOptions.None);
                    if (components.Length >= 3)
                    {
                        string name64Value = components[0];
                        if (name64Value.Length > 0) name = name64Value.Base64Decode();

                        string creationTime64Value = components[1];
                        if (creationTime64Value.Length > 0) creationTime = Json.Deserialize<DateTime>(creationTime64Value.Base64Decode());

                        string parameters64Value = components[2];
                        if (parameters64Value.Length > 0)
                        {
                            var paramStrings = parameters64Value.Base64Decode().Split(new [] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var paramString in paramStrings)
                            {
                                // Splitting with a limit of two keeps any further '=' in the
                                // value, so "q=a=b" gives key "q" and value "a=b". Pairs with an
                                // empty key or value are dropped, and a repeated key keeps its
                                // last value.
                                var paramKeyValue = paramString.Split(new [] { "=" }, 2, StringSplitOptions.None);
                                if (paramKeyValue.Length >= 2)
                                {
                                    var key = paramKeyValue[0];
                                    var value = paramKeyValue[1];
                                    if ((key.Length > 0) && (value.Length > 0))
                                    {
                                        parameters[key] = value;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// A null name is written as "-", and null parameters leave the third field empty. The
        /// result is a line ending in ':' that the parsing constructor reads back as an event with
        /// no parameters.
        /// </summary>
        public string Serialize()
        {
            var s = new StringBuilder();
            s.Append((name ?? "-").Base64Encode());
            s.Append(":");
            s.Append(Json.Serialize<DateTime>(creationTime).Base64Encode());
            s.Append(":");
            if (parameters != null)
            {
                s.Append(string.Join(";", parameters.Select((pair) => pair.Key + "=" + pair.Value)).Base64Encode());
            }
            return s.ToString();
        }
    }
}
