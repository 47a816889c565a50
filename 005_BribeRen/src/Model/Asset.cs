/*
 * Models a stored file asset as an SQLite table row, filled from a JSON dictionary by Parse.
 * FileUrl chooses where to fetch the file: the private URL first, then the public one, and
 * otherwise a download URL that Communicator builds from the Id. deletedAssets reads the stored
 * rows that have no file reference, and ToString gives a multi-line dump of the fields.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Util;
using BribeRen.Communication;

namespace BribeRen.Model
{
    public class Asset : Entity
    {
        public String Name { get; set; }
        public String NormalizedName { get; set; }
        public String Tags { get; set; }
        public String FileName { get; set; }
        public String FileReference { get; set; }
        public String PublicFileUrl { get; set; }
        public String PrivateFileUrl { get; set; }
        public String MimeType { get; set; }
        public Int32 FileLength { get; set; }
        public String MD5Checksum { get; set; }
        public bool ValidFile { get; set; }

        /// <summary>
        /// [Ignore] keeps this computed value out of the table. For example, with PrivateFileUrl ""
        /// and PublicFileUrl "p" the result is "p"; with both empty, the URL is built from Id.
        /// </summary>
        [Ignore]
        public String FileUrl
        {
            get
            {
                // A whitespace-only URL counts as absent here, just as it does in IsPublic.
                if (!StringExtensions.IsNullOrWhiteSpace(PrivateFileUrl)) return PrivateFileUrl;
                else if (IsPublic) return PublicFileUrl;
                else return Communicator.DynamicAssetDownloadUrl(Id.ToString());
            }
        }

        [Ignore]
        public bool IsPublic
        {
            get { return !StringExtensions.IsNullOrWhiteSpace(PublicFileUrl); }
        }

        public static Asset Parse(Dictionary<String, dynamic> jsonDict)
        {
            // Missing keys fall back to 0 or an empty string. The JSON key "file_url" fills
            // PrivateFileUrl, not a field named after it.
            Asset asset = new Asset
            {
                Id = (long)jsonDict.GetOrDefault("id", 0),
                Name = jsonDict.GetOrDefault("name", String.Empty),
                NormalizedName = jsonDict.GetOrDefault("normalized_name", String.Empty),
                FileReference = jsonDict.GetOrDefault("file_reference", String.Empty),
                PublicFileUrl = jsonDict.GetOrDefault("public_file_url", String.Empty),
                PrivateFileUrl = jsonDict.GetOrDefault("file_url", String.Empty),
                FileName = jsonDict.GetOrDefault("file_name", String.Empty),
                Tags = jsonDict.GetOrDefault("tags", String.Empty),
                MimeType = jsonDict.GetOrDefault("mime_type", String.Empty),
                FileLength = (int)jsonDict.GetOrDefault("file_length", 0),
                MD5Checksum = jsonDict.GetOrDefault("md5_checksum", String.Empty),
            };

            // ValidFile is never read from the JSON, so every parsed asset starts out invalid.
            asset.ValidFile = false;
            return asset;
        }

        /// <summary>The stored assets without a file reference: they have no file to show.</summary>
        public static List<Asset> deletedAssets()
        {
            // Only null or "" match here, so a whitespace-only reference is not treated as
            // deleted.
            return Database.Connection.Table<Asset>().Where(asset => asset.FileReference == null || asset.FileReference == "").ToList();
        }

        public override string ToString()
        {
            // Each field goes on its own line, indented by two tabs under the "Asset:" heading.
            string seperator = Environment.NewLine + "\t\t";

            return "Asset: " + seperator + string.Join(seperator,
                new string[]{
                    "Id: " + Id,
                    "Name: " + Name,
                    "NormalizedName: " + NormalizedName,
                    "FileReference: " + FileReference,
                    "PublicFileUrl: " + PublicFileUrl,
                    "PrivateFileUrl: " + PrivateFileUrl,
                    "FileName: " + FileName,
                    "Tags: " + Tags,
                    "MimeType: " + MimeType,
                    "FileLength: " + FileLength
                }
            );

        }
    }
}
