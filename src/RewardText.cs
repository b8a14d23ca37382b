/*
 * Replays each child DOTween animation on enable and resets the first child's local position on
 * disable.
 */
using DG.Tweening;
using UnityEngine;

public class RewardText : MonoBehaviour
{
    private void OnEnable()
    {
        foreach(DOTweenAnimation tween in GetComponentsInChildren<DOTweenAnimation>())
        {
            tween.DORestart(false);
        }
    }

    private void OnDisable()
    {
        transform.GetChild(0).localPosition = new Vector3(-0.132f, 0f, 0f); 
    }
}
