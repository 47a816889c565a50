/*
 * Keeps a user-defined tree of folders and files in memory and persists it as indented JSON under
 * the user folder. The static Shared instance owns the tree through its nameless Root folder. Save
 * serializes Root with Newtonsoft, and Load reads the file into a dictionary and rebuilds Root in
 * place. Each item's parent back-reference is excluded from JSON, so Deserialize restores it while
 * building children, and Remove uses it to detach an item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Util;
using BribeRen.Communication.AssetMailList;
using BribeRen.Model;

namespace BribeRen {
   public class CustomLocalContentManager {
      public static CustomLocalContentManager Shared = new CustomLocalContentManager();
      public CustomLocalContentFolder Root = new CustomLocalContentFolder() {
         Name = ""
      };


      private String FilePath {
         get {
            var filePath = Path.Combine(BribeRen.Shared.Config.UserFolderPath, "custom_local_files", "custom_local_files.json");

            return filePath;
         }
      }

      public void Save() {
         var filePath = FileSystem.FilePathByCreatingDirectoryOnFilesystemIfNeeded(this.FilePath);
         // Ignoring ParentFolder and IsRoot keeps child-to-parent links from forming a reference
         // loop. TypeId is a public property, so it is written, and Deserialize later dispatches
         // on it.
         string jsonData = JsonConvert.SerializeObject(this.Root, Formatting.Indented);

         File.WriteAllText(filePath, jsonData);
      }

      public void Load() {
         var filePath = this.FilePath;
         var fileInfo = new FileInfo(filePath);

         // A missing file is only logged, leaving Root as it was.
         if (fileInfo.Exists) {
            var json = File.ReadAllText(filePath);

            Dictionary<string, object> deserialized = Json.Deserialize<Dictionary<string, object>>(json);

            // Root is refilled rather than replaced, so existing references to the Shared.Root
            // object stay valid.
            this.Root.Deserialize(deserialized);
         } else {
            Util.Log.WriteLine("file not found: " + filePath);
         }
      }
   }

   public abstract class CustomLocalContentItem {
      public string Name;
      [JsonIgnore]
      public CustomLocalContentFolder ParentFolder;
      public abstract String TypeId { get; }

      public abstract void Deserialize(dynamic json);
      public abstract void Remove();
   }

   public class CustomLocalContentFolder : CustomLocalContentItem {
      public List<CustomLocalContentItem> Items = new List<CustomLocalContentItem>();
      public override String TypeId {
         get {
            // Folders carry this id as their type marker, and Deserialize checks the same string
            // to decide to build a folder.
            return "assetMailList";
         }
      }
      [JsonIgnore]
      public bool IsRoot {
         get {
            return this.ParentFolder == null;
         }
      }

      public void AddFolder(string name) {
         this.Items.Add(new CustomLocalContentFolder() {
            Name = name,
            ParentFolder = this
         });
      }

      public void AddFile(string filePath, string name) {
         var item = new CustomLocalContentFile() {
            Name = name,
            FilePath = filePath,
            ParentFolder = this
         };

         this.Items.Add(item);
      }

      public override void Deserialize(dynamic json) {
         try {
            Name = json["Name"];
            // Existing children are discarded before reading. If an exception occurs midway, the
            // catch below logs it and the folder keeps only the items read so far.
            this.Items.Clear();

            foreach (dynamic item in json["Items"]) {
               if (item["TypeId"] == "assetMailList") {
                  var folder = new CustomLocalContentFolder();

                  folder.Deserialize(item);
                  // The parent link is set after the child's own Deserialize, since the JSON
                  // carries no parents.
                  folder.ParentFolder = this;
                  this.Items.Add(folder);
               } else if (item["TypeId"] == "file") {
                  var file = new CustomLocalContentFile();

                  file.Deserialize(item);
                  file.ParentFolder = this;
                  this.Items.Add(file);
               } else {
                  Util.Log.WriteLine("unknown item type: " + item);
               }
            }
         } catch (Exception ex) {
            Util.Log.WriteLine(ex);
         }
      }

      public override void Remove() {
         // The root has no parent, so removing it does nothing.
         if (!this.IsRoot) {
            this.ParentFolder.Items.Remove(this);
         }
      }
   }
}
