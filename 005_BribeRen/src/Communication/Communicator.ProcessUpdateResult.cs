using Awesomium.Core;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using Util;
using BribeRen.Model;

namespace BribeRen.Communication
{
	public static partial class Communicator
	{
		private static void ProcessUpdateResult(Dictionary<string, dynamic> result)
		{
			List<Category> categoriesToAdd = null;
			result.DoIfGot("product_categories", value => categoriesToAdd = Entity.ParseToList<Category>(value), null);
			result.DoIfGot("products", ReceiveProducts, null);
			result.DoIfGot("items", ReceiveItems, null);
			result.DoIfGot(assetsUrlPart, ReceiveAssets, null);

			Dictionary<string, object> deletedDict = Json.ToDictionary(result.GetOrDefault("deleted", null, null));
			Func<string, List<long>> getIdsToDelete = key => GetIdsToDelete(deletedDict, key);
			Func<string, List<string>> getNamesToDelete = key => GetNamesToDelete(deletedDict, key);
			List<long> categoriesToDelete = getIdsToDelete("product_categories");
			List<long> productsToDelete = getIdsToDelete("products");
			List<long> itemsToDelete = getIdsToDelete("items");
			List<long> assetsToDelete = getIdsToDelete(assetsUrlPart);
			List<string> filenamesToDelete = getNamesToDelete("filenames");

			Session.SearchCache.Clear();

			if (result.ContainsKey("remarks"))
			{
				Session.RemarksNew = Entity.ParseToList<Remark>(result["remarks"]["new"]);
				Session.RemarksChanged = Entity.ParseToList<Remark>(result["remarks"]["changed"]);
			}

			string pendingWebTemplateVersion = AddWebTemplateToDownloadListIfNeeded(result);

			dynamic files = result.GetOrDefault("files", null, null);
			if (files != null)
			{
				Action<string, string> addFileToDownloadList = (key, lengthKey) => AddFileToDownloadList(files, key, lengthKey);
				addFileToDownloadList("views", "views_length");
				addFileToDownloadList(assetsUrlPart, "assets_length");
				addFileToDownloadList("imprint", null);
				addFileToDownloadList("privacy_note", null);
				addFileToDownloadList("terms_of_use", null);

				dynamic additionalFiles = files["additional_files"];
				if (additionalFiles != null)
				{
					foreach (dynamic file in additionalFiles)
					{
						string name = file["name"].Value ?? "";
						long length = file["length"].Value ?? 0;
						if (name.Length > 0)
						{
							DownloadOperationList.Add(new FileDownloadInfo
							{
								Operation = FileDownloadInfo.OperationType.Update,
								SourcePath = Path.GetFileName(name),
								SourceType = FileDownloadInfo.FileType.UpdatePackage,
								AbsoluteDestinationPath = Path.Combine(Shared.Config.HtmlFolderPath, Path.GetFileName(name)),
								Length = length
							});
						}
					}
				}
			}

			Database.GetEntitiesWithIds<Category>(categoriesToDelete).NullSafe(v => v.ForEach(DeleteFileReferencedByEntity));
			Database.GetEntitiesWithIds<Product>(productsToDelete).NullSafe(v => v.ForEach(DeleteFileReferencedByEntity));
			Database.GetEntitiesWithIds<Item>(itemsToDelete).NullSafe(v => v.ForEach(DeleteFileReferencedByEntity));
			filenamesToDelete.NullSafe(v => v.ForEach(DeleteFileWithName));

			Session.ActionToPerformAfterUpdateFilesDownload = () => ApplyUpdate(categoriesToAdd, categoriesToDelete, productsToDelete, itemsToDelete, assetsToDelete, pendingWebTemplateVersion);
		}
	}
}
