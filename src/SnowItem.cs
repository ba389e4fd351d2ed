/*
 * Moves one snowflake from its position at Init to a target by linear interpolation, one step per
 * Fall call, while rotating it a fixed small angle each step. Init must run after the flake is
 * placed, because it captures the current local position as the start. When progress reaches 1 the
 * flake marks itself done and returns to GameObjectPool.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Globe;

public class SnowItem : MonoBehaviour
{
    /// <summary>
    /// Base progress per Fall call before it is divided by duration.
    /// </summary>
    private readonly float SPEED = .002f;
    private float speed;
    float rate;
    Image _icon;
    Vector3 startPosition, endPosition;
    float diff;
    Vector3 angles;

    float rotateMargin = 1f;

    void Awake()
    {
        _icon = GetComponent<Image>();
    }

    public bool IsDone { get; private set; }

    public void Init(Sprite sprite, Vector3 end, float scale, float duration = 1f)
    {
        IsDone = false;
        rate = 0;

        _icon.sprite = null;
        _icon.sprite = sprite;
        _icon.SetNativeSize();

        // A random 0.5 to 1 of the scale the spawner gave, so far flakes stay the smaller ones.
        transform.localScale = Vector3.one * scale * UnityEngine.Random.Range(.5f, 1f);

        speed = SPEED / duration;
        // At scale 1 this is zero. For a far flake at 0.75 with duration 1 it is about -0.0005, so
        // each step is roughly 0.0015 instead of 0.002 and far flakes fall more slowly.
        diff = (scale - 1) * speed * UnityEngine.Random.Range(.8f, 1.2f);

        angles = new Vector3(0, 0, UnityEngine.Random.Range(-rotateMargin, rotateMargin));

        startPosition = transform.localPosition;
        endPosition = end;
    }

    public void Fall()
    {
        if (IsDone) return;

        rate = rate + speed + diff;
        // Unclamped, so the last step can carry the flake slightly past endPosition before it is
        // recycled.
        transform.localPosition = Vector3.LerpUnclamped(startPosition, endPosition, rate);
        transform.Rotate(angles);

        if (rate >= 1)
        {
            IsDone = true;
            GameObjectPool.instance.RecycleGameObject(gameObject);
        }
    }

    /// <summary>
    /// Recycles at once without finishing the fall; setting IsDone keeps Fall from moving it
    /// afterwards.
    /// </summary>
    public void ForceToDestory()
    {
        IsDone = true;
        GameObjectPool.instance.RecycleGameObject(gameObject);
    }
}
