// Stand-in for Unity's media and scene-rendering components (VideoPlayer, AudioSource, Animator,
// ParticleSystem, Camera, renderers, AssetBundle): not Unity. State and events only: nothing is
// decoded, played or drawn; clocks advance with the player loop (Engine.Step) and raise the events
// the scripts wait for (video started/loopPointReached, animation events, clip and particle ends).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoTimeSource { AudioDSPTimeSource = 0, GameTimeSource = 1 }

    /// <summary>A clip's description; the host makes them (Unity imports them).</summary>
    public class VideoClip : Object
    {
        public double length = 5;
        public double frameRate = 30;
        public uint width = 1920, height = 1080;
        public ushort audioTrackCount;
        public ulong frameCount { get { return (ulong)Math.Round(length * frameRate); } }
        public VideoClip() { }
        public VideoClip(string name, double length, uint width = 1920, uint height = 1080) { this.name = name; this.length = length; this.width = width; this.height = height; }
    }

    /// <summary>
    /// Plays nothing: Play starts a clock (prepareCompleted and started are raised on the next frame),
    /// which raises loopPointReached after the clip's length. A url plays for DefaultUrlLength seconds;
    /// a local file that doesn't exist raises errorReceived instead. Setting url or clip while the
    /// player plays, or has playOnAwake, (re)starts it, as Unity does.
    /// </summary>
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        /// <summary>Length, size and rate a url's content is taken to have.</summary>
        public static double DefaultUrlLength = 5;
        public static uint DefaultUrlWidth = 1920, DefaultUrlHeight = 1080;
        public static double DefaultUrlFrameRate = 30;

        /// <summary>
        /// In this stub, frameDropped and clockResyncOccurred are never raised, unlike Unity, which
        /// raises them when frames are dropped or the clock is resynchronised.
        /// </summary>
        public event EventHandler prepareCompleted, started, loopPointReached, seekCompleted, frameDropped;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event TimeEventHandler clockResyncOccurred;

        string urlValue;
        VideoClip clipValue;
        bool playing, paused, prepared, prepareRequested, startPending;
        double clock;

        public VideoSource source = VideoSource.VideoClip;
        public bool playOnAwake = true;
        public bool isLooping;
        public bool sendFrameReadyEvents;
        public float playbackSpeed = 1f;
        public VideoRenderMode renderMode = VideoRenderMode.RenderTexture;
        public RenderTexture targetTexture;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitVertically;
        public VideoTimeSource timeSource = VideoTimeSource.AudioDSPTimeSource;

        public string url { get { return urlValue; } set { bool changed = urlValue != value; urlValue = value; source = VideoSource.Url; if (changed) SourceChanged(); } }
        public VideoClip clip { get { return clipValue; } set { bool changed = clipValue != value; clipValue = value; source = VideoSource.VideoClip; if (changed) SourceChanged(); } }
        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public double length { get { return source == VideoSource.VideoClip ? clipValue?.length ?? 0 : HasSource() ? DefaultUrlLength : 0; } }
        public float frameRate { get { return (float)(source == VideoSource.VideoClip ? clipValue?.frameRate ?? 0 : DefaultUrlFrameRate); } }
        public ulong frameCount { get { return (ulong)Math.Round(length * frameRate); } }
        public uint width { get { return !prepared ? 0 : source == VideoSource.VideoClip ? clipValue?.width ?? 0 : DefaultUrlWidth; } }
        public uint height { get { return !prepared ? 0 : source == VideoSource.VideoClip ? clipValue?.height ?? 0 : DefaultUrlHeight; } }
        /// <summary>
        /// In this stub, audioTrackCount is 1 whenever a clip or url is set and ignores
        /// VideoClip.audioTrackCount, unlike Unity, which reports the number of audio tracks the
        /// content actually has.
        /// </summary>
        public ushort audioTrackCount { get { return (ushort)(HasSource() ? 1 : 0); } }
        /// <summary>
        /// In this stub, setting time moves the clock at once and raises seekCompleted within the
        /// setter, unlike Unity, where the seek runs asynchronously and seekCompleted arrives
        /// later.
        /// </summary>
        public double time { get { return clock; } set { clock = Math.Max(0, value); seekCompleted?.Invoke(this); } }
        /// <summary>
        /// In this stub, setting frame moves the clock without raising seekCompleted, unlike Unity,
        /// which raises it for frame seeks as well.
        /// </summary>
        public long frame { get { return (long)(clock * frameRate); } set { clock = frameRate > 0 ? value / (double)frameRate : 0; } }

        bool HasSource() { return source == VideoSource.VideoClip ? clipValue != null : !string.IsNullOrEmpty(urlValue); }

        void SourceChanged()
        {
            bool wasPlaying = playing;
            playing = paused = prepared = startPending = prepareRequested = false;
            clock = 0;
            if (HasSource() && (wasPlaying || playOnAwake) && isActiveAndEnabled) Play();
        }

        public void Prepare() { if (!prepared) prepareRequested = true; }
        public void Play()
        {
            if (playing && !paused) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Cannot Play a disabled VideoPlayer"); return; }
            playing = true;
            paused = false;
            startPending = true;
            if (!prepared) prepareRequested = true;
        }
        public void Pause() { if (playing) paused = true; else if (HasSource()) { Prepare(); } }
        public void Stop() { playing = paused = prepared = startPending = prepareRequested = false; clock = 0; }

        void OnEnable() { if (playOnAwake && HasSource()) Play(); }
        void OnDisable() { Stop(); }

        /// <summary>Returns false (and raises errorReceived) when the content can't be opened.</summary>
        bool Open()
        {
            if (!HasSource()) return false;
            if (source == VideoSource.Url)
            {
                string path = null;
                if (Uri.TryCreate(urlValue, UriKind.Absolute, out var u) && u.IsFile) path = u.LocalPath;
                else if (!urlValue.Contains("://")) path = urlValue;
                if (path != null && !File.Exists(path))
                {
                    playing = paused = startPending = prepareRequested = false;
                    errorReceived?.Invoke(this, "VideoPlayer cannot play url : " + urlValue);
                    return false;
                }
            }
            prepared = true;
            prepareRequested = false;
            prepareCompleted?.Invoke(this);
            return true;
        }

        void Update()
        {
            if (prepareRequested && !prepared && !Open()) return;
            if (!playing) return;
            if (startPending)
            {
                startPending = false;
                started?.Invoke(this);
                if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
                return;
            }
            if (paused) return;
            var len = length;
            clock += (timeSource == VideoTimeSource.GameTimeSource ? Time.deltaTime : Time.unscaledDeltaTime) * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            if (len > 0 && clock >= len)
            {
                if (isLooping) clock %= len;
                else { clock = len; playing = false; }
                loopPointReached?.Invoke(this);
            }
        }

        internal override Object CloneShallow()
        {
            var copy = (VideoPlayer)base.CloneShallow();
            copy.playing = copy.paused = copy.prepared = copy.startPending = copy.prepareRequested = false;
            copy.clock = 0;
            copy.ClearEvents();
            return copy;
        }
        void ClearEvents() { prepareCompleted = started = loopPointReached = seekCompleted = frameDropped = null; errorReceived = null; frameReady = null; clockResyncOccurred = null; }
    }
}

namespace UnityEngine
{
    // ---------------- audio ----------------

    /// <summary>A clip's description (length = samples / frequency); no sound data is decoded.</summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 2;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        float[] sampleData;

        public AudioClip() { }
        /// <summary>For the host: a clip of that name and length in seconds.</summary>
        public AudioClip(string name, float lengthSeconds, int frequency = 44100, int channels = 2)
        {
            this.name = name; this.frequency = frequency; this.channels = channels; samples = (int)Math.Round(lengthSeconds * frequency);
        }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (sampleData == null) sampleData = new float[samples * channels];
            Array.Copy(data, 0, sampleData, offsetSamples * channels, Math.Min(data.Length, sampleData.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            // In this stub, a clip loaded by the host has no samples, so GetData fills the buffer
            // with zeros unless SetData stored data first, unlike Unity, which returns the clip's
            // decoded samples.
            if (sampleData != null) Array.Copy(sampleData, offsetSamples * channels, data, 0, Math.Min(data.Length, sampleData.Length - offsetSamples * channels));
            else Array.Clear(data, 0, data.Length);
            return true;
        }
    }

    /// <summary>Holds its settings; a played clip counts as playing until its length has passed (real time, times pitch).</summary>
    public class AudioSource : MonoBehaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f, timeValue, delay;
        bool playing, paused;
        List<float> oneShots = new List<float>();

        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public int priority = 128;
        public float spatialBlend;
        public float maxDistance = 500f;
        public bool bypassEffects, bypassListenerEffects, bypassReverbZones, ignoreListenerVolume, ignoreListenerPause;

        public AudioClip clip
        {
            get { return clipValue; }
            set { if (clipValue == value) return; clipValue = value; playing = paused = false; timeValue = 0; }
        }
        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public bool isPlaying { get { return (playing && !paused) || oneShots.Count > 0; } }
        public float time
        {
            get { return timeValue; }
            set { timeValue = clipValue == null ? 0 : Mathf.Clamp(value, 0, clipValue.length); }
        }

        public void Play() { Begin(0); }
        public void Play(ulong delaySamples) { Begin(delaySamples / 44100f); }
        public void PlayDelayed(float delay) { Begin(Math.Max(0, delay)); }
        void Begin(float wait)
        {
            if (clipValue == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (timeValue >= clipValue.length) timeValue = 0;
            playing = true; paused = false; delay = wait;
        }
        public void Pause() { if (playing) paused = true; }
        public void Stop() { playing = paused = false; timeValue = 0; delay = 0; oneShots.Clear(); }
        public void Stop(bool stopOneShots) { playing = paused = false; timeValue = 0; if (stopOneShots) oneShots.Clear(); }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShots.Add(clip.length / Math.Max(0.01f, Math.Abs(pitch)));
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip == null ? 0 : clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        void OnEnable() { if (playOnAwake && clipValue != null && !playing) Play(); }
        void OnDisable() { playing = paused = false; oneShots.Clear(); }

        void Update()
        {
            if (AudioListener.pause && !ignoreListenerPause) return;
            float dt = Time.unscaledDeltaTime;
            for (int i = oneShots.Count - 1; i >= 0; i--) if ((oneShots[i] -= dt) <= 0) oneShots.RemoveAt(i);
            if (!playing || paused || clipValue == null) return;
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            timeValue += dt * Math.Abs(pitch);
            float len = clipValue.length;
            if (timeValue >= len)
            {
                if (loop && len > 0) timeValue %= len;
                else { playing = false; timeValue = 0; }
            }
        }

        internal override Object CloneShallow()
        {
            var copy = (AudioSource)base.CloneShallow();
            copy.oneShots = new List<float>();
            copy.playing = copy.paused = false;
            return copy;
        }
    }

    public class AudioListener : Behaviour
    {
        static float volumeValue = 1f;
        public static float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public static bool pause;
    }

    // ---------------- animation ----------------
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
        public bool isFiredByAnimator { get; internal set; }
    }

    /// <summary>A clip as data: the host sets its name, length and looping; events are called by name on the animated object.</summary>
    public class AnimationClip : Object
    {
        List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; } = 1f;
        public float frameRate = 60f;
        public WrapMode wrapMode;
        public bool isLooping { get; set; }
        public bool empty { get { return length <= 0; } }
        public Bounds localBounds;
        public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList = new List<AnimationEvent>(value ?? new AnimationEvent[0]); } }
        public AnimationClip() { }
        public AnimationClip(string name, float length, bool loop = false) { this.name = name; this.length = length; isLooping = loop; }
        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException(nameof(evt));
            eventList.Add(evt);
            eventList.Sort((a, b) => a.time.CompareTo(b.time));
        }
        internal AnimationEvent[] EventsRaw() { return eventList.ToArray(); }
    }

    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] clips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return clips; } set { clips = value ?? new AnimationClip[0]; } }
        public RuntimeAnimatorController() { }
        /// <summary>For the host: each clip becomes a state of the same name; the first is the default state.</summary>
        public RuntimeAnimatorController(string name, params AnimationClip[] clips) { this.name = name; animationClips = clips; }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip clipValue;
        public AnimationClip clip { get { return clipValue; } }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Loop;
        internal float m_NormalizedTime, m_Length, m_Speed;
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop != 0; } }
    }

    /// <summary>
    /// One layer whose states are the controller's clips (named after them). The current state's clock
    /// runs after Update (LateUpdate here) at speed; animation events between the last time and the new
    /// one are sent by name to the behaviours on this object. Parameters are only stored.
    /// </summary>
    public class Animator : MonoBehaviour
    {
        RuntimeAnimatorController controller;
        AnimationClip current;
        float stateTime;
        bool evaluated;
        Dictionary<int, object> parameters = new Dictionary<int, object>();

        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public bool keepAnimatorStateOnDisable;
        public bool fireEvents = true;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set { controller = value; Rebind(); }
        }

        /// <summary>Unity's hash: the CRC-32 of the text.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        AnimationClip Find(int hash)
        {
            return controller?.animationClips.FirstOrDefault(c => c != null && (StringToHash(c.name) == hash || StringToHash("Base Layer." + c.name) == hash));
        }
        AnimationClip DefaultState() { return controller?.animationClips.FirstOrDefault(c => c != null); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var clip = Find(stateNameHash);
            if (clip == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            bool same = clip == current;
            current = clip;
            if (!float.IsNegativeInfinity(normalizedTime)) { stateTime = normalizedTime * clip.length; evaluated = false; }
            else if (!same) { stateTime = 0; evaluated = false; }
        }
        /// <summary>
        /// In this stub, CrossFade ignores the transition duration and switches to the state at
        /// once through Play, unlike Unity, which blends from the current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }

        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { parameters[id] = false; }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return parameters.TryGetValue(id, out var v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return parameters.TryGetValue(id, out var v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        /// <summary>
        /// In this stub, dampTime and deltaTime are ignored and the value is stored at once, unlike
        /// Unity, which moves the parameter gradually toward it.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return parameters.TryGetValue(id, out var v) && v is float f ? f : 0f; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (current == null) return new AnimatorStateInfo { m_Speed = 1 };
            int shortHash = StringToHash(current.name);
            return new AnimatorStateInfo
            {
                m_Name = shortHash, m_Length = current.length,
                m_NormalizedTime = current.length > 0 ? stateTime / current.length : 0f,
                m_Speed = 1f, m_Loop = current.isLooping ? 1 : 0,
            };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return current == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clipValue = current } };
        }

        /// <summary>Back to the default state at time 0, parameters cleared.</summary>
        public void Rebind()
        {
            current = DefaultState();
            stateTime = 0;
            evaluated = false;
            parameters.Clear();
        }

        /// <summary>Advances the current state by deltaTime (times speed) and fires the events passed.</summary>
        public void Update(float deltaTime)
        {
            if (current == null) current = DefaultState();
            if (current == null) return;
            var clip = current;
            float from = stateTime, to = stateTime + deltaTime * speed, len = clip.length;
            bool includeFrom = !evaluated;
            evaluated = true;
            stateTime = to;
            if (!fireEvents) return;
            var events = clip.EventsRaw();
            if (events.Length == 0 || len <= 0 || to < from) return;
            if (!clip.isLooping)
            {
                foreach (var e in events) if ((includeFrom ? e.time >= from : e.time > from) && e.time <= to && current == clip) Fire(e, clip);
                return;
            }
            // Looping: walk cycle by cycle over the absolute time span.
            for (double cycle = Math.Floor(from / len) * len; cycle <= to && current == clip; cycle += len)
                foreach (var e in events)
                {
                    double at = cycle + e.time;
                    if (e.time >= len && e.time > 0) at = cycle + len;
                    if ((includeFrom ? at >= from : at > from) && at <= to && current == clip) Fire(e, clip);
                }
        }

        void Fire(AnimationEvent e, AnimationClip clip)
        {
            e.animatorStateInfo = GetCurrentAnimatorStateInfo(0);
            e.animatorClipInfo = new AnimatorClipInfo { clipValue = clip };
            e.isFiredByAnimator = true;
            bool received = false;
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
            {
                var m = Engine.FindMethod(mb.GetType(), e.functionName);
                if (m == null) continue;
                received = true;
                object arg = null;
                var ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    var t = ps[0].ParameterType;
                    arg = t == typeof(AnimationEvent) ? e : t == typeof(int) ? e.intParameter : t == typeof(float) ? e.floatParameter
                        : t == typeof(string) ? e.stringParameter : typeof(Object).IsAssignableFrom(t) ? e.objectReferenceParameter : (object)null;
                }
                Engine.Call(mb, e.functionName, arg);
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
                Debug.LogError("'" + name + "' AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
        }

        void Awake() { if (current == null) Rebind(); }
        void OnDisable() { if (!keepAnimatorStateOnDisable) { current = DefaultState(); stateTime = 0; evaluated = false; } }
        void Update() { }
        void LateUpdate() { Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime); }

        internal override Object CloneShallow()
        {
            var copy = (Animator)base.CloneShallow();
            copy.parameters = new Dictionary<int, object>(parameters);
            return copy;
        }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary>The legacy Animation component: plays its clip for the clip's length (looping by wrapMode).</summary>
    public class Animation : MonoBehaviour
    {
        readonly List<AnimationClip> clips = new List<AnimationClip>();
        AnimationClip playingClip;
        float clock;
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        public bool isPlaying { get { return playingClip != null; } }
        public AnimationClip GetClip(string clipName) { return clips.FirstOrDefault(c => c.name == clipName) ?? (clip != null && clip.name == clipName ? clip : null); }
        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { if (clip == null) return false; playingClip = clip; clock = 0; return true; }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer) { var c = GetClip(animation); if (c == null) return false; playingClip = c; clock = 0; return true; }
        public bool IsPlaying(string name) { return playingClip != null && playingClip.name == name; }
        public void Stop() { playingClip = null; clock = 0; }
        public void Stop(string name) { if (IsPlaying(name)) Stop(); }
        void OnEnable() { if (playAutomatically && clip != null) Play(); }
        void OnDisable() { Stop(); }
        void LateUpdate()
        {
            if (playingClip == null) return;
            clock += Time.deltaTime;
            bool loops = (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || playingClip.wrapMode == WrapMode.Loop || playingClip.isLooping);
            if (clock >= playingClip.length && !loops) Stop();
        }
    }

    // ---------------- particles ----------------
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public partial class ParticleSystem : MonoBehaviour
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; this.constant = constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constant = max; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f : constant; }
            public float Evaluate(float time, float lerpFactor) { return mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerpFactor) : constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
            internal float Max { get { return mode == ParticleSystemCurveMode.TwoConstants ? constantMax : constant; } }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; }
            public Color Evaluate(float time) { return color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>Like Unity's: a handle whose setters write through to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = Math.Max(0.05f, value); } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool prewarm { get { return ps.prewarm; } set { ps.prewarm = value; } }
            public MinMaxCurve startDelay { get { return ps.startDelay; } set { ps.startDelay = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public MinMaxCurve startRotation { get { return ps.startRotation; } set { ps.startRotation = value; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public MinMaxCurve gravityModifier { get { return ps.gravityModifier; } set { ps.gravityModifier = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
            public bool useUnscaledTime { get { return ps.useUnscaledTime; } set { ps.useUnscaledTime = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = Math.Max(0, value); } }
            public ParticleSystemStopAction stopAction { get { return ps.stopAction; } set { ps.stopAction = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return ps.scalingMode; } set { ps.scalingMode = value; } }
        }
    }

    /// <summary>
    /// A clock, not particles: Play runs `time` up to main.duration (wrapping when looping) after
    /// Update (in LateUpdate, as Unity simulates after scripts); a non-looping system keeps playing
    /// until its last particles' lifetime has passed, then stops and applies stopAction.
    /// particleCount is an estimate from the emission rate.
    /// </summary>
    public partial class ParticleSystem : MonoBehaviour
    {
        internal float duration = 5f, simulationSpeed = 1f;
        internal bool loop = true, prewarm, playOnAwake = true, useUnscaledTime, emissionEnabled = true;
        internal MinMaxCurve startDelay = 0f, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f, rateOverTime = 10f;
        internal MinMaxGradient startColor = Color.white;
        internal int maxParticles = 1000;
        internal ParticleSystemStopAction stopAction;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;

        bool playing, paused, emitting;
        float clock, elapsed, sinceStop, extra;

        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public float time { get { return clock; } set { clock = Math.Max(0, value); } }
        public int particleCount
        {
            get
            {
                if (!emissionEnabled) return Math.Min(maxParticles, (int)extra);
                float life = startLifetime.Max;
                float span = emitting ? Math.Min(elapsed, life) : Math.Max(0, Math.Min(elapsed, life) - sinceStop);
                return Math.Min(maxParticles, (int)(rateOverTime.Max * span + extra));
            }
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var ps in Targets(withChildren)) ps.PlayOne(); }
        void PlayOne()
        {
            if (paused) { paused = false; return; }
            if (playing && emitting) return;
            if (!playing) { clock = 0; elapsed = 0; extra = 0; }
            playing = true; emitting = true; sinceStop = 0;
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.emitting = false; ps.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.Finish();
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var ps in Targets(withChildren)) if (ps.playing) ps.paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var ps in Targets(withChildren)) { ps.extra = 0; if (!ps.emitting) ps.sinceStop = float.MaxValue; } }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return Targets(withChildren).Any(ps => ps.playing || ps.particleCount > 0); }
        public void Simulate(float t) { Simulate(t, true, true, true); }
        public void Simulate(float t, bool withChildren, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (restart) { ps.clock = 0; ps.elapsed = 0; ps.extra = 0; ps.emitting = true; }
                ps.playing = true; ps.Advance(t); ps.paused = true;
            }
        }

        void Finish()
        {
            playing = emitting = paused = false;
            clock = 0; elapsed = 0; extra = 0; sinceStop = 0;
        }

        void Advance(float dt)
        {
            if (dt <= 0) return;
            elapsed += dt;
            if (emitting)
            {
                clock += dt;
                if (clock >= duration)
                {
                    if (loop) clock %= duration;
                    else { clock = duration; emitting = false; sinceStop = 0; }
                }
            }
            else sinceStop += dt;
            if (!emitting && sinceStop >= startLifetime.Max) Stopped();
        }

        void Stopped()
        {
            Finish();
            switch (stopAction)
            {
                case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
                case ParticleSystemStopAction.Destroy: Destroy(gameObject); break;
                case ParticleSystemStopAction.Callback: gameObject.SendMessage("OnParticleSystemStopped", null, SendMessageOptions.DontRequireReceiver); break;
            }
        }

        void OnEnable() { if (playOnAwake) Play(false); }
        void OnDisable() { Finish(); }
        void LateUpdate()
        {
            if (!playing || paused) return;
            Advance((useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * simulationSpeed);
        }
    }

    // ---------------- rendering ----------------
    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get { return o; } set { o = value; } }
        public Vector3 direction { get { return d; } set { d = value.normalized; } }
        public Vector3 GetPoint(float distance) { return o + d * distance; }
        public override string ToString() { return "Origin: " + o + ", Dir: " + d; }
    }

    /// <summary>Holds its settings; the point conversions are the plain projection math of its transform (looking along +z).</summary>
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public float depth;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public int targetDisplay;
        public Rect rect = new Rect(0, 0, 1, 1);
        public bool allowMSAA = true, useOcclusionCulling = true;
        float? aspectValue;

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var all = allCameras;
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }
        public static Camera current { get { return null; } }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); } }

        public int pixelWidth { get { return (int)(TargetWidth() * rect.width); } }
        public int pixelHeight { get { return (int)(TargetHeight() * rect.height); } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * TargetWidth(), rect.y * TargetHeight(), pixelWidth, pixelHeight); }
            set { rect = new Rect(value.x / TargetWidth(), value.y / TargetHeight(), value.width / TargetWidth(), value.height / TargetHeight()); }
        }
        public float aspect { get { return aspectValue ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); } set { aspectValue = value; } }
        float TargetWidth() { return targetTexture != null ? targetTexture.width : Screen.width; }
        float TargetHeight() { return targetTexture != null ? targetTexture.height : Screen.height; }

        float HalfHeightAt(float distance) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeightAt(local.z);
            if (h == 0) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2 * h * aspect) + 0.5f, local.y / (2 * h) + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2 * h * aspect, (position.y - 0.5f) * 2 * h, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
            var near = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }

        /// <summary>
        /// In this stub, Render is empty and draws nothing, unlike Unity, which renders the
        /// camera's view into its target.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] mats = new Material[0];
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        /// <summary>
        /// In this stub, bounds is a box centred on the transform's position and sized by its lossy
        /// scale, unlike Unity, which computes it from the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        /// <summary>
        /// In this stub, localBounds is always a unit cube at the origin, whatever is rendered.
        /// </summary>
        public Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }
        public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        /// <summary>
        /// In this stub, material returns and sets the shared material itself, unlike Unity, whose
        /// getter gives this renderer its own copy of the material on first access.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        internal override Object CloneShallow() { var copy = (Renderer)base.CloneShallow(); copy.mats = (Material[])mats.Clone(); return copy; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public Vector2 size = Vector2.one;
    }

    // ---------------- asset bundles ----------------
    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
    public class AssetBundleRequest : ResourceRequest { public Object[] allAssets { get; internal set; } = new Object[0]; }

    /// <summary>
    /// A bundle file that exists opens (once at a time, as in Unity); its contents are whatever the host's
    /// Contents lookup answers (bundle path, asset name, type), else nothing.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        /// <summary>For the host: what a bundle holds under a name (null: nothing).</summary>
        public static Func<string, string, Type, Object> Contents;
        public string path { get; private set; }
        public Object mainAsset { get { return Lookup("", typeof(Object)); } }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        /// <summary>
        /// In this stub, crc and offset are ignored and the file is never read, unlike Unity, which
        /// reads from the offset and rejects the archive when a non-zero CRC does not match.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var full = Path.GetFullPath(path);
            if (loaded.TryGetValue(full, out var existing) && existing)
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { path = full, name = Path.GetFileName(full) };
            loaded[full] = bundle;
            return bundle;
        }
        /// <summary>
        /// In this stub, the bundle is opened before the request is returned, unlike Unity, which
        /// loads it in the background.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path); }
        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        /// <summary>
        /// In this stub, the bytes are not read and crc is ignored: any non-empty array yields a
        /// bundle named Memory with an empty path. This bundle is not added to the loaded table, so
        /// opening the same bytes twice is not refused, unlike Unity.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null || binary.Length == 0) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            return new AssetBundle { name = "Memory", path = "" };
        }

        Object Lookup(string assetName, Type type)
        {
            var o = Contents?.Invoke(path, assetName, type);
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }
        public bool Contains(string assetName) { return Lookup(assetName, typeof(Object)) != null; }
        public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(Object)); }
        public Object LoadAsset(string assetName, Type type)
        {
            if (assetName == null) throw new NullReferenceException("The input asset name cannot be null.");
            return Lookup(assetName, type);
        }
        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string assetName) { return LoadAssetAsync(assetName, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string assetName, Type type) { var a = LoadAsset(assetName, type); return new AssetBundleRequest { asset = a, allAssets = a == null ? new Object[0] : new[] { a } }; }
        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object { return LoadAssetAsync(assetName, typeof(T)); }
        public Object[] LoadAssetWithSubAssets(string assetName) { return LoadAssetWithSubAssets(assetName, typeof(Object)); }
        /// <summary>
        /// In this stub, only the named asset itself is returned, unlike Unity, which also returns
        /// the sub-assets stored with it.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string assetName, Type type)
        {
            var a = LoadAsset(assetName, type == typeof(object) ? typeof(Object) : type);
            return a == null ? new Object[0] : new[] { a };
        }
        public T[] LoadAssetWithSubAssets<T>(string assetName) where T : Object { return LoadAssetWithSubAssets(assetName, typeof(T)).OfType<T>().ToArray(); }
        /// <summary>
        /// In this stub, every LoadAllAssets overload returns an empty array, even when Contents
        /// would answer for named assets, unlike Unity, which returns everything the bundle holds.
        /// </summary>
        public Object[] LoadAllAssets() { return new Object[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }
    }
}
