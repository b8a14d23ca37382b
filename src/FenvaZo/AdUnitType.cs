namespace FenvaZo
{
    /// <summary>
    /// The kinds of ad unit that DalmevanAds holds one of each.
    /// </summary>
    public enum AdUnitType
    {
        Banner,
        Interstitial,
        RewardedVideo
    }
}
