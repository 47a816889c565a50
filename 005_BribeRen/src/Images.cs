/*
 * Builds WPF image sources from pack URIs that point into the configured assembly, under a folder
 * that subclasses can override. Bad parameters or failed loads are logged and return null instead
 * of throwing.
 */
using System.Linq;
using System.Windows.Media;
using Util;

namespace BribeRen
{
	/// <summary>
	/// Base class that allows to load images from an assembly. The image source can then be used in eg code behind
	/// </summary>
	public class Images
	{
		protected virtual string RelativeImagesPath { get {return "res/gfx/";} }
		
		public virtual ImageSource SourceForImageName(string imageName)
		{
			string assemblyName = Shared.Config.AssemblyName;
			string imagesRelativePath = this.RelativeImagesPath;
			
			if (assemblyName.IsNullOrEmpty() || imagesRelativePath.IsNullOrEmpty() || imageName.IsNullOrEmpty())
			{
				DLog.WriteLine(string.Format("invalid parameters: assembly={0} path={1} imageName={2}", 
				                             assemblyName, 
				                             imagesRelativePath, 
				                             imageName));
				return null;
			}
			
			// Adds the separator so that, for example, "res/gfx" and "a.png" become
			// "res/gfx/a.png" and not "res/gfxa.png".
			if (!imagesRelativePath.EndsWith("/"))
			{
				imagesRelativePath = imagesRelativePath + "/";
			}
			
			try
			{
				return new ImageSourceConverter().
					ConvertFromString(string.Format("pack://application:,,,/{0};component/{1}{2}", 
				                                    assemblyName, imagesRelativePath, imageName)) as ImageSource;
			}
			catch (System.Exception)
			{
				DLog.WriteLine("could not load image with name: " + imageName);
				return null;
			}
		}
		
		#region Image Properties
		public virtual ImageSource TextButtonBgImageSource
		{
			get { return this.SourceForImageName("btn_only_background.png"); }
		}
		#endregion
	}
}
