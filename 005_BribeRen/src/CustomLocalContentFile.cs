/*
 * File item of local content: Deserialize copies Name and FilePath from a dynamic JSON object, and
 * Remove detaches the item from its parent folder.
 */
using System;
using System.Collections.Generic;
using BribeRen.Model;
using Util;

namespace BribeRen
{
	public class CustomLocalContentFile : CustomLocalContentItem
	{

		public override string TypeId {
			get { return "file"; }
		}

		public string FilePath { get; set; }

		#region Lifetime

		public override void Deserialize (dynamic json)
		{
			// Any exception while reading is logged and swallowed, so Name may already be set
			// while FilePath keeps its old value.
			try {
				Name = json ["Name"];
				FilePath = json ["FilePath"];
			} catch (Exception ex) {
				Log.WriteLine (ex);
			}
		}

		#endregion

		#region Editing

		public override void Remove ()
		{
			this.ParentFolder.Items.Remove (this);
		}

		#endregion
	}
}
