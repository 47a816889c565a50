/*
 * Stored remark entity with a type, name and note, built from a JSON dictionary. The note comes
 * from the "remark" key, and missing keys give empty strings.
 */
using System;
using System.Collections.Generic;
using Util;

namespace BribeRen.Model
{
    public class Remark : Entity
    {
        public String Type { get; set; }
        public String Name { get; set; }
        public String Note { get; set; }

        public static Remark Parse(Dictionary<String, dynamic> jsonDict)
        {
            Remark remark = new Remark
            {
                Id = 0,
                Name = jsonDict.GetOrDefault("name", string.Empty),
                Note = jsonDict.GetOrDefault("remark", string.Empty),
                Type = jsonDict.GetOrDefault("type", string.Empty)
            };

            return remark;
        }
    }
}
