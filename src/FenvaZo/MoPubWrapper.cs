/*
 * Static helpers over the MoPub SDK: each plugin loader wraps a single ad unit id in a one-element
 * array, and InitializeMoPubManager forces MoPubManager's static constructor to run.
 */
using System.Runtime.CompilerServices;
namespace FenvaZo
{
    public class MoPubWrapper
    {
		public MoPubWrapper ()
		{
		}

		public static void loadBannerPluginsForAdUnits (string adUnit)
		{
			MoPub.loadBannerPluginsForAdUnits (new string[]{ adUnit });	
		}

		public static void loadInterstitialPluginsForAdUnits(string adUnit)
		{
			MoPub.loadInterstitialPluginsForAdUnits(new string[]{adUnit});
		}

		public static void loadRewardedVideoPluginsForAdUnits(string adUnit)
		{
			MoPub.loadRewardedVideoPluginsForAdUnits(new string[]{adUnit});
		}


		public static void InitializeMoPubManager() {
			// The runtime runs a type initializer at most once, so later calls do nothing.
			RuntimeHelpers.RunClassConstructor(typeof(MoPubManager).TypeHandle);
		}
    }
}
