using System.Runtime.InteropServices;

namespace Util
{
	// http://stackoverflow.com/questions/2031824/what-is-the-best-way-to-check-for-internet-connectivity-using-net/2994011#2994011
	// This additional answer is only useful when NLM reference is not available
	// Look for the accepted answer for a better more managed solution, when NLM is available
	public class InternetAvailability
	{
		[DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState(out int description, int reservedValue);

		/// <summary>
		/// Returns wininet's connected state. The connection flags are discarded, and the reserved
		/// argument must be 0.
		/// </summary>
		public static bool InternetIsAvailable()
		{
			int description;
			return InternetGetConnectedState(out description, 0);
		}
	}
}
