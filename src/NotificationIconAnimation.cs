/*
 * Pulses the object's scale between its starting size and 1.1 every quarter second, looping
 * forever.
 */
using UnityEngine;
using DG.Tweening;

public class NotificationIconAnimation : MonoBehaviour
{

    void Start()
    {
        transform.DOScale(1.1f, 0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetAutoKill(true);
    }
}
