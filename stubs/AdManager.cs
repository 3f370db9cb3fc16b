// Stand-in for the ad network's manager: no ads are fetched; it only keeps whether ads would show.
using System;

public class AdManager : Singleton<AdManager> {
    public bool initialized;
    public bool showing;

    public void InitializeAds() { initialized = true; }
    public void ShowAds() {
        showing = true;
        Console.WriteLine("Ads: shown");
    }
    public void HideAds() { showing = false; }
}
