/*
 * Animates one pooled star: it grows from zero to full size in half a second, then after a random
 * 0.1 to 0.5 second delay shrinks back, and is recycled to GameObjectPool a tenth of a second
 * later.
 */
using DG.Tweening;
using Globe;
using UnityEngine;

public class ShiningStar : MonoBehaviour
{
    public void Create()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, .5f).OnComplete(Hide);
    }

    void Hide()
    {
        float delay = Random.Range(.1f, .5f);
        transform.DOScale(Vector3.zero, .5f).SetDelay(delay).OnComplete(Remove);
    }

    void Remove()
    {
        GameObjectPool.instance.RecycleGameObjectDelay(gameObject, .1f);
    }
}
