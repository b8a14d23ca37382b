/*
 * Sets a fixed orthographic camera size when the screen is exactly 1125 by 2436 pixels.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private void Awake()
    {
        if (Screen.width == 1125 && Screen.height == 2436)
        {
            GetComponent<Camera>().orthographicSize = 5.8f;
        }
    }

    void Update()
    {
    }
}
