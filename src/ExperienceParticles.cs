/*
 * Pulls a pooled experience particle toward the GameController's experience target each frame.
 * Within 0.125 units it shrinks for one second after a half-second delay, then resets its scale
 * and returns itself to the object pool.
 */
using UnityEngine;
using DG.Tweening;

public class ExperienceParticles : MonoBehaviour
{
    private Vector3 targetPos;

    private bool canGiveExp = true;
    private void OnEnable()
    {
        canGiveExp = true;
        targetPos = GameController.Instance.expParticleTarget.transform.position;
    }

    private void Update()
    {
        targetPos = GameController.Instance.expParticleTarget.transform.position;
        transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * 7.5f);

        if(Vector3.Distance(transform.position, targetPos) < 0.125f)
        {
            if(canGiveExp)
            {
                // Cleared before the tween starts so the shrink runs only once per activation;
                // OnEnable sets it again when the pool reuses the object.
                canGiveExp = false;
                transform.DOScale(0.01f, 1f).SetDelay(0.5f).SetAutoKill(true).OnKill(delegate
                {
                    transform.localScale = Vector3.one;
                    ObjectPoolManager.Instance.RemoveObject(gameObject);
                });
            }
        }
    }

    private void OnDisable()
    {
        transform.localScale = Vector3.one;
    }
}
