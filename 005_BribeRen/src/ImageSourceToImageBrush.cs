using System.Windows.Media;

namespace BribeRen
{
	/// <summary>
	/// Extension that makes it possible to set the source of an ImageBrush, by calling 
	/// YourImageBrush.Source = YourImageSource.ToImageBrush();
	/// </summary>
	public static class ImageSourceToImageBrush {
		public static ImageBrush ToImageBrush(this ImageSource imageSource) {
			// A null source yields a null brush instead of an ImageBrush without an image.
			if (null == imageSource) {
				return null;
			}
			return new ImageBrush(imageSource);
		}
	}
}
