/*
 * Asks for a store rating through a native plugin. RateRequest first tries the platform review
 * dialog; if that opens, it counts the request and stops asking after three. Otherwise a
 * Yes/No/Later alert is shown, and the answer sets rateUsEnabled, which ImprovedRateUsPrompt also
 * reads.
 */
using System;
using UnityEngine;
using VoxelBusters.NativePlugins.UI;
using VoxelBusters.NativePlugins;

public class RateUs : MonoBehaviour
{
    public static RateUs Instance;
    private string[] answerString;

    [SerializeField] private bool requestEnabled = true;

    // Use this for initialization.
    void Awake ()
	{
		// Each Awake replaces Instance, so the latest instance wins.
		Instance = this;
		requestEnabled = PlayerPrefs.GetInt("rateUsEnabled", 1) != 0;
	}

    /// <summary>
    /// Returns false only when requests are disabled; otherwise it returns true, whichever dialog
    /// was used.
    /// </summary>
    public bool RateRequest()
	{
		Debug.Log("RateUs: Rate requested! Enabled = " + requestEnabled);
		if (!requestEnabled)
			return false;

		bool didStoreDialog = false;
        // Any exception is treated as no review dialog, so the alert is used instead.
        try
		{
			didStoreDialog = StoreReviewController.instance.requestReview();
		}
		catch (Exception)
		{
			Debug.Log("RateUs: Could not determine availability of store view controller. Going on without it.");
		}

		Debug.Log("RateUs: Rate requested! StoreController = " + didStoreDialog);
		if (didStoreDialog)
		{
			//Count number of times asked for review
			int tryCount = PlayerPrefs.GetInt("rateUsTries", 0) + 1;
			PlayerPrefs.SetInt("rateUsTries", tryCount);
			if (tryCount >= 3)
			{
				requestEnabled = false;
				PlayerPrefs.SetInt("rateUsEnabled", 0);
			}
		}
		else
		{
			string title = "Having fun?";
			string message = "Do you want to rate us?";

			string button1 = "Yes";
			string button2 = "No";
			string button3 = "Later";

			answerString = new string[] { button1, button2, button3 };

			NPBinding.UI.ShowAlertDialogWithMultipleButtons(title, message, answerString, OnRequestAnswer);
		}
		return true;
	}

	void OnRequestAnswer(string answer)
	{
		// Answers are matched against the button labels: Yes and No stop future requests, while
		// Later keeps them on.
		if (answer == answerString[0])
		{
			//Player said yes!
			requestEnabled = false;
			PlayerPrefs.SetInt("rateUsEnabled", 0);

			OpenRateScreen();
		}
		else if (answer == answerString[1])
		{
			//Player said no!
			requestEnabled = false;
			PlayerPrefs.SetInt("rateUsEnabled", 0);
		}
		else if (answer == answerString[2])
		{
			//Player said later!
			requestEnabled = true;
			PlayerPrefs.SetInt("rateUsEnabled", 1);
		}
	}
	
	void OpenRateScreen()
	{
		NPBinding.Utility.OpenStoreLink(NPBinding.Utility.GetBundleIdentifier());
	}
}
