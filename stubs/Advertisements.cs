// Stand-in for the Unity Ads service (UnityEngine.Advertisements): an ad is always ready and is always watched to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isReady(string zoneId)
		{
			return true;
		}

		// The ad "plays" until the next frame, then reports Finished.
		public static void Show(string zoneId, ShowOptions options)
		{
			Engine.Log("advertisement: " + zoneId);
			Engine.Post(() => {
				if (options != null && options.resultCallback != null) {
					options.resultCallback(ShowResult.Finished);
				}
			});
		}
	}
}
