/// <summary>
/// Contract for an ad backend: enable and disable hooks, and Init taking callbacks. Rewarded video
/// and interstitials each have tag-keyed check, fetch and bool-returning show calls, and banners
/// have show and hide.
/// </summary>
public interface IAdProvider {

    void OnEnable();
    void OnDisable();

    void Init( AdProviderCallbacks callbacks );

    void ShowDebugInfo();

    //--------------------------------------------------------------------
    // Rewarded video
    //--------------------------------------------------------------------
    bool IsRewardVideoAvailable( string tag );
    void FetchRewardVideo( string tag );
    bool ShowRewardVideo( string tag );

    bool IsInterstitialAvailable( string tag );
    void FetchInterstitial( string tag );
    bool ShowInterstitial( string tag );

    void ShowBannerAds();
    void HideBannerAds();
}
