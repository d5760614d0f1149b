// Stand-in helper: clears the static state of the plugin stand-ins (events, sign-in, scores, billing, ads, Photon) for a fresh test.
public static class StandIns {
	public static void Reset() {
		StandInScheduler.Clear();
		GoogleIABManager.Reset();
		GoogleIAB.Reset();
		GPGManager.Reset();
		PlayGameServices.Reset();
		FingerGestures.Reset();
		PhotonClient.Reset();
		AudioController.playing.Clear();
		BannerAds.initialized = BannerAds.shown = BannerAds.deactivated = false;
		FlurryAndroid.sessions.Clear();
		GoogleAnalytics.screens.Clear();
	}
}
