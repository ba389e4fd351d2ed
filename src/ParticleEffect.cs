/*
 * Wraps a ParticleSystem with timed callbacks: addKeyframe registers handlers at times given in
 * seconds of playback, and Update fires them as playback passes each time. When the system reaches
 * its main duration, any remaining keyframes fire, completeHandler runs, and the object may then
 * be disabled or destroyed. Keyframes are cleared on disable, so they must be added again for each
 * enabled run.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffect : MonoBehaviour, IComparer<ParticleEffectKeyFrame>
{
    private List<ParticleEffectKeyFrame> keyFrames = new List<ParticleEffectKeyFrame>();

    ParticleSystem particle;

    public ParticleEffectCompleteHandler completeHandler;

    public bool AutoDisable = false;
    public bool AutoDestroy = false;

    bool keyFramesIsDirty = false;

    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    void OnEnable()
    {
        if (!particle.isPlaying)
        {
            particle.Play();
        }
    }
    void OnDisable()
    {
        clearKeyFrames();
    }

    public float duration
    {
        get
        {
            return particle.main.duration;
        }
    }

    void Update()
    {
        if (!particle.isPlaying) { return; }

        if (keyFramesIsDirty)
        {
            keyFramesIsDirty = false;

            // Keyframes are sorted by ascending time so Update can stop at the first one not yet
            // due; entries with equal times have no guaranteed order.
            if (keyFrames.Count > 1) { keyFrames.Sort(this); }
        }

        if (keyFrames.Count > 0)
        {
            for (int i = 0; i < keyFrames.Count; i++)
            {
                var keyFrame = keyFrames[i];
                // A keyframe fires on the frame that crosses its time; for example, at time 0.9
                // with a 0.02 s step, a keyframe at 0.91 fires. A keyframe at time 0 fires on the
                // first playing frame.
                if (keyFrame.time != 0 && !(particle.time < keyFrame.time && particle.time + Time.deltaTime >= keyFrame.time)) { break; }

                // The decrement keeps the index on the entry that moved into this slot.
                keyFrames.RemoveAt(i--);
                if (keyFrame.handler != null)
                {
                    keyFrame.handler(this, keyFrame.handlerArgs);
                }
            }
        }

        // This detects the frame that reaches the end; with duration 2, a time of 1.99 and a 0.016
        // s step trigger it.
        if (particle.time < particle.main.duration && particle.time + Time.deltaTime >= particle.main.duration)
        {
            if (keyFrames.Count > 0)
            {
                while (keyFrames.Count > 0)
                {
                    var keyFrame = keyFrames[0];
                    keyFrames.RemoveAt(0);

                    if (keyFrame.handler != null)
                    {
                        keyFrame.handler(this, keyFrame.handlerArgs);
                    }
                }
            }

            if (completeHandler != null)
            {
                completeHandler(this);
            }

            if (AutoDisable) { gameObject.SetActive(false); }
            if (AutoDestroy) { Destroy(gameObject); }
        }
    }

    public void addKeyframe(float time, ParticleEffectKeyFrameHandler handler, object handlerArgs = null)
    {
        keyFramesIsDirty = true;

        var kf = new ParticleEffectKeyFrame();

        kf.time = time;
        kf.handler = handler;
        kf.handlerArgs = handlerArgs;

        keyFrames.Add(kf);
    }

    public void clearKeyFrames()
    {
        keyFrames.Clear();
    }

    public int Compare(ParticleEffectKeyFrame x, ParticleEffectKeyFrame y)
    {
        if (x.time < y.time) { return -1; }
        else if (x.time > y.time) { return 1; }
        else { return 0; }
    }
}

/// <summary>
/// Its time is in seconds and is compared against ParticleSystem.time.
/// </summary>
public class ParticleEffectKeyFrame
{
    public float time = 0f;
    public ParticleEffectKeyFrameHandler handler;
    public object handlerArgs = null;
}
