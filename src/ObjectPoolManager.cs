/*
 * Keeps one ObjectPool per prefab name in a dictionary, keyed by the name plus "_Pool". Spawning
 * takes a copy from the matching pool and creates the pool on first use. Removing strips
 * "(Clone)", which Unity adds on Instantiate, from the instance name to find the pool again.
 * PreloadObject fills a new pool gradually through a MEC coroutine, and the Instance getter builds
 * a manager object when none exists.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class ObjectPoolManager : MonoBehaviour
{
    #region Singleton
    private static ObjectPoolManager _instance = null;
    #endregion

    #region Variables

    public static ObjectPoolManager Instance
    {
        get
        {
            // With no instance, a new GameObject gets the component; its Awake runs during
            // AddComponent and sets _instance, so later calls return it.
            if (_instance == null)
            {
                GameObject go = new GameObject("ObjectPoolManager");
                return go.AddComponent<ObjectPoolManager>();
            }
            return _instance;
        }
    }

    private Dictionary<string, ObjectPool> activeObjectPools = new Dictionary<string, ObjectPool>();

    #endregion

    #region Functions
    void Awake()
    {
        _instance = this;
    }

    public void PreloadObject(GameObject _objectToPreload, int _preloadAmount, float _spawnTime = 0)
    {
        // Preloading is skipped entirely when a pool already exists for the prefab, even if that
        // pool holds fewer copies than asked for.
        if (activeObjectPools.ContainsKey(GetObjectPoolName(_objectToPreload.name)))
        {
            return;
        }
        else
        {
            CreateNewObjectPool(_objectToPreload);
        }
        Timing.RunCoroutine(PreloadObjectsOverTime(_objectToPreload, _preloadAmount, _spawnTime));
        

    }

    void CreateNewObjectPool(GameObject _object)
    {
        // This empty GameObject, named after the pool, serves as parent for every pooled copy.
        GameObject poolObj = new GameObject();
        poolObj.name = GetObjectPoolName(_object.name);
        ObjectPool pool = new ObjectPool(_object, poolObj.transform, GetObjectPoolName(_object.name));

        activeObjectPools.Add(GetObjectPoolName(_object.name), pool);
    }

    IEnumerator<float> PreloadObjectsOverTime(GameObject _objectToSpawn, int _amount, float _spawnTime)
    {
        // Copies are spread evenly over _spawnTime. For example, 2 seconds for 10 copies waits 0.2
        // s between them, and the default of 0 waits 0 each time. With _amount 0 the loop does not
        // run.
        float spawnInterval = _spawnTime / _amount;
        int spawnedCount = 0;

        while (spawnedCount < _amount)
        {
            // Each step checks that the pool still exists in the dictionary before instantiating.
            if (activeObjectPools.ContainsKey(GetObjectPoolName(_objectToSpawn.name)))
            {
                GameObject currObj = GameObject.Instantiate(_objectToSpawn);

                currObj.transform.SetParent(activeObjectPools[GetObjectPoolName(_objectToSpawn.name)].ParentTransform);

                currObj.SetActive(false);

                activeObjectPools[GetObjectPoolName(_objectToSpawn.name)].AddObject(currObj);
            }

            spawnedCount += 1;
            yield return Timing.WaitForSeconds(spawnInterval);
        }
    }

    /// <summary>
    /// Pools are found by the prefab's own name, so pass the prefab, not a spawned copy whose name
    /// ends in (Clone).
    /// </summary>
    public GameObject SpawnObject(GameObject _objectToSpawn)
    {
        if (activeObjectPools.ContainsKey(GetObjectPoolName(_objectToSpawn.name)))
        {
            return activeObjectPools[GetObjectPoolName(_objectToSpawn.name)].GetObject();

        }
        else
        {
            CreateNewObjectPool(_objectToSpawn);
            return activeObjectPools[GetObjectPoolName(_objectToSpawn.name)].GetObject();
        }
    }

    public GameObject SpawnObject(GameObject _objectToSpawn, Vector3 _spawnPos, Vector3 _spawnScale, Quaternion _spawnRot)
    {
        if (activeObjectPools.ContainsKey(GetObjectPoolName(_objectToSpawn.name)))
        {
            GameObject objectToSpawn = activeObjectPools[GetObjectPoolName(_objectToSpawn.name)].GetObject();
            objectToSpawn.transform.position = _spawnPos;
            objectToSpawn.transform.localScale = _spawnScale;
            objectToSpawn.transform.rotation = _spawnRot;


            return objectToSpawn;
        }
        else
        {
            // On first use a pool is made, and its copy is placed like any other.
            CreateNewObjectPool(_objectToSpawn);
            return SpawnObject(_objectToSpawn, _spawnPos, _spawnScale, _spawnRot);
        }
    }

    public bool RemoveObject(GameObject _objectToRemove)
    {
        // Returns true when the object went back into its pool, or false with a logged error when
        // no pool matches its cleaned name.
        if (activeObjectPools.ContainsKey(GetObjectPoolName(GetCleanObjectName(_objectToRemove.name))))
        {
            activeObjectPools[GetObjectPoolName(GetCleanObjectName(_objectToRemove.name))].AddObject(_objectToRemove);
            return true;
        }
        else
        {
            Debug.Log("<color=red>Object Pool Error</color>: Failed to remove object, no object pool exists for object <color=red>" +
                GetCleanObjectName(_objectToRemove.name) + "</color>");
            return false;
        }
    }

    public void RemoveObject(GameObject _objectToRemove, float _time)
    {
        // The object is returned after _time seconds on a MEC coroutine; this overload reports no
        // result to the caller.
        Timing.RunCoroutine(DelayedRemove(_objectToRemove, _time));
    }

    IEnumerator<float> DelayedRemove(GameObject _objectToRemove, float _time)
    {
        yield return Timing.WaitForSeconds(_time);
        // Unity's null check skips objects that were destroyed during the wait.
        if(_objectToRemove)
        {
            if (activeObjectPools.ContainsKey(GetObjectPoolName(GetCleanObjectName(_objectToRemove.name))))
            {
                activeObjectPools[GetObjectPoolName(GetCleanObjectName(_objectToRemove.name))].AddObject(_objectToRemove);
            }
            else
            {
                Debug.Log("<color=red>Object Pool Error</color>: Failed to remove object, no object pool exists for object <color=red>" +
                    GetCleanObjectName(_objectToRemove.name) + "</color>");
            }
        }
    }

    string GetObjectPoolName(string _objectName)
    {
        return _objectName + "_Pool";
    }

    string GetCleanObjectName(string _objectName)
    {
        // For example, "Car(Clone)" becomes "Car", so the key is "Car_Pool" again.
        return _objectName.Replace("(Clone)", string.Empty);
    }
    #endregion
}
