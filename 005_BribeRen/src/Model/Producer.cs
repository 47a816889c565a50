/*
 * Stored producer entity holding a name and email. Parse builds it from a JSON dictionary; a
 * missing id falls back to 0, and a missing name or email to an empty string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Util;

namespace BribeRen.Model
{
    public class Producer : Entity
    {
        public String Name { get; set; }
        public String Email { get; set; }

        public static Producer Parse(Dictionary<String, dynamic> jsonDict)
        {
            return new Producer
            {
                Id = (long)jsonDict.GetOrDefault("id", 0),
                Name = jsonDict.GetOrDefault("name", string.Empty),
                Email = jsonDict.GetOrDefault("email", string.Empty)
            };
        }
    }
}
