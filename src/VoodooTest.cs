using UnityEngine;

/// <summary>
/// Marks the SDK's test setup: only a test setup scene holds one, and the game skips its ads,
/// saves and sign-in while Instance is set.
/// </summary>
public class VoodooTest : MonoBehaviour
{
    public static VoodooTest Instance;

    void Awake()
    {
        Instance = this;
    }
}
