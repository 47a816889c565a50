/*
 * Wraps Newtonsoft.Json to turn objects into JSON text, turn text back into typed objects, and
 * convert parsed dynamic JSON values into dictionaries and typed sequences. Deserialize logs any
 * exception and returns default(T), so callers cannot tell a failed parse from a null result. The
 * dynamic helpers cast their argument to JContainer or JArray, so they need a value that came from
 * parsing, such as Parse's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Awesomium.Core;
using Awesomium.Windows.Forms;
using Ionic.Zip;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Util;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace BribeRen {
    public static class Json {
        /// <summary>
        /// Used only when deserializing into Dictionary&lt;string, object&gt;; with
        /// TypeNameHandling.None, type names embedded in the JSON do not choose the created types.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.None,
            TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full
        };

        /// <summary>
        /// Serializes from an object into a JSON string
        /// </summary>
        /// <param name="obj">The object</param>
        /// <returns>A JSON string</returns>
        public static string Serialize<T>(T obj) {
            // Dictionaries are written indented across lines; every other object is written
            // compactly on one line.
            if (obj is Dictionary<string, object>) {
                return JsonConvert.SerializeObject(obj, Formatting.Indented);
            }

            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Deserializes a json string into a ty object.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the data to.</typeparam>
        /// <param name="json">The json string</param>
        /// <returns></returns>
        public static T Deserialize<T>(string json) {

            // A null string gives default(T), which is null for reference types and zero or false
            // for value types.
            if (json == null) {
                return default(T);
            }

            try {
                if (typeof(T) == typeof(Dictionary<string, object>)) {
                    return JsonConvert.DeserializeObject<T>(json, serializerSettings);
                }

                return JsonConvert.DeserializeObject<T>(json);
            } catch (Exception ex) {
              Log.WriteLine(ex);
                return default(T);
            }
        }

        public static JObject Parse(string json) {
            return JObject.Parse(json);
        }

        public static Dictionary<string, object> ToDictionary(dynamic value) {
            if (value == null) return null;
            // The value must be a JContainer whose items are JProperty, in practice a JObject.
            // Values stay as JToken instances and are not converted to plain CLR types.
            Dictionary<string, object> dict = new Dictionary<string, object>(((JContainer)value).Count);
            foreach (JProperty item in value) {
                dict.Add(item.Name, item.Value);
            }
            return dict;
        }

        /// <summary>
        /// Lazy: nothing is converted until the caller iterates, and each element is converted with
        /// ToObject&lt;T&gt; as it is reached.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(dynamic value) {
            if (value != null) {
                for (var i = 0; i < value.Count; i++) {
                    yield return ((JArray)value)[i].ToObject<T>();
                }
            }
        }

        public static List<T> ToList<T>(dynamic value) {
            if (value == null) return null;
            // Unlike Enumerate, this converts every element at once, into a list sized up front
            // from Count.
            List<T> list = new List<T>(value.Count);
            for (var i = 0; i < value.Count; i++) {
                list.Add(((JArray)value)[i].ToObject<T>());
            }

            return list;
        }
    }
}
