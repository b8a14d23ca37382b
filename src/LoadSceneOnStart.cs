/*
 * Switches to the scene named by SceneToLoad as soon as Start runs.
 */
using UnityEngine;

public class LoadSceneOnStart : MonoBehaviour
{
    public string SceneToLoad;

    void Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneToLoad);
    }
}
