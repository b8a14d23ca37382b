/*
 * Passes three numeric display conditions for interstitial ads to VoodooSauce at start.
 */
using UnityEngine;

public class InterstitialTimingFix : MonoBehaviour
{
    void Start()
    {
        VoodooSauce.SetInterstitialAdsDisplayConditions(60, 30, 3);
    }
}
