/*
 * Preloads each prefab in objectsToPreload into the object pools at Start, taking its count from
 * objectPreloadCounts at the same index.
 */
using UnityEngine;

public class PoolPreloader : MonoBehaviour
{
    [Header("Objects to preload")]
    public GameObject[] objectsToPreload;
    public int[] objectPreloadCounts;

    void Start()
    {
        for (int i = 0; i < objectsToPreload.Length; i++)
        {
            ObjectPoolManager.Instance.PreloadObject(objectsToPreload[i], objectPreloadCounts[i]);
        }

    }
}
