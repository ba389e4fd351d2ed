/*
 * Adds timed callbacks to an Animator effect. addKeyframe queues handlers at normalized times
 * within the current state, and Update fires them as playback crosses each one. AnimationEnd fires
 * whatever is left, then completeHandler, then an optional disable or destroy. Start attaches an
 * end-of-clip event to the clip, and OnDisable clears the queue, so keyframes must be added again
 * for each run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one queued callback, whose time is a fraction of the state's length because Update
/// compares it with normalizedTime.
/// </summary>
public class SpriteEffectKeyFrame
{
    public float time = 0f;
    public SpriteEffectKeyFrameHandler eventHandler;
    public object eventHandlerArgs = null;
}

public class SpriteEffectWithCallback : MonoBehaviour, IComparer<SpriteEffectKeyFrame>
{
    private List<SpriteEffectKeyFrame> keyFrames = new List<SpriteEffectKeyFrame>();

    public SpriteEffectCompleteHandler completeHandler;

    public bool AutoDisable = false;
    public bool AutoDestroy = false;

    Animator animator;
    AnimatorStateInfo stateInfo;

    bool keyFramesIsDirty = false;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);

        AnimatorClipInfo[] infoArray = animator.GetCurrentAnimatorClipInfo(0);
        AnimatorClipInfo info = infoArray[infoArray.Length - 1];

        AnimationEvent evt = new AnimationEvent();
        // The event is placed at the state's length in seconds so it fires as the clip ends.
        evt.time = stateInfo.length;
        evt.functionName = EncodedStrings.EndEventName.Decode();

        // AddEvent appends to the clip asset, so without this check each new instance would add
        // another end event.
        if (System.Array.Exists(info.clip.events, e => e.functionName == evt.functionName)) return;
        info.clip.AddEvent(evt);
    }

    void AnimationEnd()
    {
        if (keyFrames.Count > 0)
        {
            while (keyFrames.Count > 0)
            {
                var keyFrame = keyFrames[0];
                keyFrames.RemoveAt(0);

                if (keyFrame.eventHandler != null)
                {
                    keyFrame.eventHandler(this, keyFrame.eventHandlerArgs);
                }
            }
        }

        if (completeHandler != null) { completeHandler(this); }

        if (AutoDisable) { gameObject.SetActive(false); }
        if (AutoDestroy) { Destroy(gameObject); }
    }

    private void OnEnable()
    {
        stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.shortNameHash > 0) { animator.Play(stateInfo.shortNameHash, 0, 0); }
    }

    private void OnDisable()
    {
        clearKeyFrames();
    }

    public float duration
    {
        get
        {
            // Length reads 0 until stateInfo has been fetched, as before Start, so the property
            // fetches it on demand.
            if (stateInfo.length == 0)
            {
                stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            }

            return stateInfo.length;
        }
    }

    void Update()
    {
        if (!animator.enabled) { return; }

        if (keyFramesIsDirty)
        {
            keyFramesIsDirty = false;

            if (keyFrames.Count > 1) { keyFrames.Sort(this); }
        }

        if (keyFrames.Count > 0)
        {
            // This is refreshed each frame because normalizedTime advances as the state plays.
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);

            for (int i = 0; i < keyFrames.Count; i++)
            {
                var keyFrame = keyFrames[i];

                // Time 0 fires at once; others fire when this frame's share of the state, within
                // the current loop, crosses them.
                if (keyFrame.time != 0 && !(stateInfo.normalizedTime % 1 < keyFrame.time && stateInfo.normalizedTime % 1 + Time.deltaTime / stateInfo.length >= keyFrame.time)) { break; }

                // For example, with a 2 s state at normalizedTime 1.48 and a 0.05 s step, the
                // fraction goes from 0.48 to 0.505, so a keyframe at 0.5 is removed and fired
                // here. The sorted order lets the loop stop at the first keyframe not yet due.
                keyFrames.RemoveAt(i--);
                if (keyFrame.eventHandler != null)
                {
                    keyFrame.eventHandler(this, keyFrame.eventHandlerArgs);
                }
            }
        }
    }

    public void addKeyframe(float time, SpriteEffectKeyFrameHandler eventHandler, object eventHandlerArgs = null)
    {
        keyFramesIsDirty = true;

        var kf = new SpriteEffectKeyFrame();

        kf.time = time;
        kf.eventHandler = eventHandler;
        kf.eventHandlerArgs = eventHandlerArgs;

        keyFrames.Add(kf);
    }

    public void clearKeyFrames()
    {
        keyFrames.Clear();
    }

    public int Compare(SpriteEffectKeyFrame x, SpriteEffectKeyFrame y)
    {
        if (x.time < y.time) { return -1; }
        else if (x.time > y.time) { return 1; }
        else { return 0; }
    }
}
