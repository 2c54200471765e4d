// Stand-in for the ad service plug-in: no ads, it only remembers whether ads were started and
// whether they are shown, for the host to read.
public static class AdMobUnityPlugin
{
    public static bool AdsStarted { get; private set; }
    public static bool AdsShown { get; private set; }
    public static void StartAds() => AdsStarted = true;
    public static void ShowAds() => AdsShown = true;
    public static void HideAds() => AdsShown = false;
}
