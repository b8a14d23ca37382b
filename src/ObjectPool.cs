/*
 * Keeps inactive copies of one prefab in a queue under a parent transform. AddObject stores and
 * hides an object. GetObject hands one out, reparented to the scene root, or instantiates a fresh
 * copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool
{
    private Transform parentTransform;
    private string name;
    private GameObject poolObject;
    private Queue<GameObject> pooledObjects = new Queue<GameObject>();

    public ObjectPool(GameObject _poolObject, Transform _parentTransform, string _name)
    {
        poolObject = _poolObject;
        parentTransform = _parentTransform;
        name = _name;
    }

    public Transform ParentTransform
    {
        get { return parentTransform; }
        set { parentTransform = value; }
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }



    public void AddObject(GameObject _objectToAdd)
    {
        _objectToAdd.transform.SetParent(parentTransform);
        _objectToAdd.SetActive(false);
        pooledObjects.Enqueue(_objectToAdd);
    }

    public GameObject GetObject()
    {

        // A copy is dequeued only while more than one is queued, so the last queued object stays
        // in the pool and a new one is instantiated instead.
        if (pooledObjects.Count > 1)
        {
            GameObject currObject = pooledObjects.Dequeue();
            currObject.transform.SetParent(null);
            currObject.SetActive(true);
            return currObject;
        }

        else
        {

            // New copies appear at (100, 0, 0) with no parent and join the pool only when passed
            // to AddObject.
            return GameObject.Instantiate(poolObject, Vector3.right * 100, Quaternion.identity);

        }


    }
}
