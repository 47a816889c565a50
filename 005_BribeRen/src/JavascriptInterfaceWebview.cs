/*
 * Shows a local client page in an Awesomium web control and answers JavaScript calls with product
 * image references looked up in the database. Subclasses supply the page path and the bindings.
 */
using System;
using System.IO;
using System.Linq;
using Awesomium.Core;
using Awesomium.Windows.Forms;
using Util;
using BribeRen.Model;

namespace BribeRen
{
	public abstract class JavascriptInterfaceWebview : WebControl
	{
		public abstract string ClientPage { get; }

		public abstract void setupJavascriptBinding();

		public JavascriptInterfaceWebview() : base()
		{
			// The base constructor calls this before any subclass constructor body runs, so
			// subclass fields set there are still unassigned.
			this.setupJavascriptBinding();
		}

		public void LoadClientPage()
		{
			// A null or nonexistent page path loads about:blank instead.
			if (this.ClientPage != null && new FileInfo(this.ClientPage).Exists) {
				this.Source = new Uri(this.ClientPage);
			} else {
				this.Source = new Uri("about:blank");
			}
		}

		public void ReloadClientPage(bool ignoreCache = false)
		{
			this.LoadClientPage();
			this.Reload(ignoreCache);
		}

		public JSValue getVariantImage(object sender, JavascriptMethodEventArgs e)
		{
			// A non-numeric argument parses to key 0.
			var productPk = StringExtensions.ParseInt64OrDefault(e.Arguments[0].ToString(), 0);
			var product = Database.GetEntityWithKey<Product>(productPk);
			return getVariantImageFromProduct(product);
		}

		public JSValue getVariantImageByProductGuid(object sender, JavascriptMethodEventArgs e)
		{
			var productGuid = e.Arguments[0].ToString();
			Product product = Database.GetEntities<Product>().FirstOrDefault(productRecord => productRecord.Guid == productGuid);
			return getVariantImageFromProduct(product);
		}

		private string getVariantImageFromProduct(Product product)
		{
			// An empty reference yields null, and a null reference comes back as null as well.
			if (product != null && string.Empty != product.ImageReference)
			{
				return product.ImageReference;
			} 
			else
			{
				return null;
			}
		}

		protected override void OnShowContextMenu(ContextMenuEventArgs e)
		{
			// Outside development the event is marked handled before it goes to the base.
			if (Config.AppEnvironment.Development != Shared.Config.CurrentAppEnvironment)
			{
				e.Handled = true;
			}
			base.OnShowContextMenu(e);
		}
	}
}
