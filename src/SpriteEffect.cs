/*
 * Makes an Animator effect report its end: Start adds an animation event at the end of the clip
 * playing on layer 0. AnimationEnd runs CompleteCallback, then optionally disables or destroys the
 * object. OnEnable restarts the current layer-0 state from time 0 so a reused object plays again.
 */
using UnityEngine;


public class SpriteEffect : MonoBehaviour
{
    public bool AutoDisable = false;
    public bool AutoDestroy = false;

    public AnimationEndCallback CompleteCallback;

    Animator animator;
    AnimatorStateInfo stateInfo;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);

        AnimatorClipInfo[] infoArray = animator.GetCurrentAnimatorClipInfo(0);
        // This needs a clip playing on layer 0 when Start runs, and it uses the last clip info
        // entry.
        AnimatorClipInfo info = infoArray[infoArray.Length - 1];

        AnimationEvent evt = new AnimationEvent();

        evt.time = stateInfo.length;
        evt.functionName = EncodedStrings.EndEventName.Decode();

        // The clip asset is shared by every instance playing it, so the event is added only once.
        if (System.Array.Exists(info.clip.events, e => e.functionName == evt.functionName)) return;
        info.clip.AddEvent(evt);
    }

    void AnimationEnd()
    {
        if (CompleteCallback != null) { CompleteCallback(gameObject); }
        if (AutoDisable) { gameObject.SetActive(false); }
        if (AutoDestroy) { Destroy(gameObject); }
    }

    private void OnEnable()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.shortNameHash > 0) { animator.Play(stateInfo.shortNameHash, 0, 0); }
    }
}
