// Stand-in for the native store review plug-in (StoreReviewController): a plain stand-in written
// from its callers in src/. There is no store review here, so a request shows nothing.
public class StoreReviewController
{
    public static StoreReviewController instance = new StoreReviewController();

    /// <summary>
    /// Whether the store's review dialog was shown: never here.
    /// </summary>
    public bool requestReview()
    {
        return false;
    }
}
