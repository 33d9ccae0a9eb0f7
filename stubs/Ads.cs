// Stand-ins of the ad networks (banner, AdMob interstitial, Unity Ads): no ad network is reached here,
// so no ad is ever loaded or ready, and the banner request only prints a line.
using System;

public class Adds
{
    public static Adds instance = new Adds();
    public void BannerTopCenter() => Console.WriteLine("ad: top banner asked for, none loaded");
}

public class AdmobScript
{
    public static AdmobScript instance = new AdmobScript();
    public static InterstitialAd interstitial = new InterstitialAd();
    public void showInterstitial() { }

    public class InterstitialAd
    {
        public bool IsLoaded() => false;
    }
}

public static class UnityAdsHelper
{
    public static bool IsReady(string placement = null) => false;
    public static void ShowAd(string placement = null) { }
}
