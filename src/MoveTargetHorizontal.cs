/*
 * Moves an object across the screen in repeated linear crossings. Each crossing picks a direction
 * at random, snaps the object to one end, and waits delay seconds. It plays a random appear sound
 * when the tween begins, and when it completes it starts the next crossing.
 */
using UnityEngine;
using DG.Tweening;

public class MoveTargetHorizontal : MonoBehaviour
{
    public float durationMin = 40f;
    public float durationMax = 45f;
    public float delay = 5f;

    public Transform LeftPosition;
    public Transform RightPosition;

    public string[] AppearSoundNames;

    void Start()
    {
        StartCrossing();
    }

    void StartCrossing()
    {
        // rd 50%
        if (Random.value > 0.5f)
        {
            entryRightToLeft();
        }
        else
        {
            entryLeftToRight();
        }
    }

    void entryRightToLeft()
    {
        // Range is the float overload here, so with the defaults a crossing lasts between 40 and
        // 45 seconds.
        float duration = Random.Range(durationMin, durationMax);

        Vector3 newPos = transform.localPosition;
        Vector3 tailPos = transform.localPosition;
        newPos.x = LeftPosition.localPosition.x;
        tailPos.x = RightPosition.localPosition.x;

        transform.localPosition = newPos;
        // This direction starts at LeftPosition's x and travels to RightPosition's x, mirrored by
        // the -1 x scale, while y and z keep their current values.
        transform.localScale = new Vector3(-1, 1, 1);

        transform.DOLocalMove(tailPos, duration).OnComplete(onComplete).SetEase(Ease.Linear).SetDelay(delay).OnStart(robyOnStart);
    }
    void entryLeftToRight()
    {
        float duration = Random.Range(durationMin, durationMax);

        Vector3 newPos = transform.localPosition;
        Vector3 tailPos = transform.localPosition;
        newPos.x = RightPosition.localPosition.x;
        tailPos.x = LeftPosition.localPosition.x;

        transform.localPosition = newPos;
        // The opposite direction goes from RightPosition's x to LeftPosition's x at normal scale.
        transform.localScale = Vector3.one;

        transform.DOLocalMove(tailPos, duration).OnComplete(onComplete).SetEase(Ease.Linear).SetDelay(delay).OnStart(robyOnStart);
    }

    void robyOnStart()
    {
        if (AppearSoundNames != null && AppearSoundNames.Length > 0)
        {
            int rd = Random.Range(0, AppearSoundNames.Length);
            AudioPlayer.instance.PlayActionOneShort(AppearSoundNames[rd]);
        }
    }

    void onComplete()
    {
        StartCrossing();
    }
}
