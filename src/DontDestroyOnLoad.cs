/*
 * Keeps the object this component sits on alive across scene loads, from Awake on.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
