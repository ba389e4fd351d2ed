/*声音处理类*/
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    /// <summary>
    /// 音频管理器
    /// </summary>
    public class AudioUtils
    {
        /// <summary>
        /// 背景音乐音量(默认强制设置1f)
        /// </summary>
        private float _bgVolume = 1f;

        /// <summary>
        /// 音效音量(默认强制设置1f)
        /// </summary>
        private float _sfxVolume = 1f;

        /// <summary>
        /// Fade-in length in seconds. It is also the timer duration used for fades in both
        /// directions.
        /// </summary>
        private const float fadeInTime = 1f;

        /// <summary>
        /// Used only to size each fade-out step, so a fade-out from full volume takes half as many
        /// ticks as a fade-in.
        /// </summary>
        private const float fadeOutTime = 0.5f;


        /// <summary>
        /// One shared object holds both the background source and the sound-effect source;
        /// whichever is needed first creates it.
        /// </summary>
        private GameObject gameObject;

        private AudioSource backgroundSource;

        private AudioSource soundSource;

        /// <summary>
        /// Id of the running fade timer, or 0 when none is running. bgVolume writes straight to the
        /// source only while this is 0, so it does not override a fade in progress.
        /// </summary>
        private int fadingCountDown;

        /// <summary>
        /// Name of the requested track. It is kept while paused or muted so that resuming can start
        /// it again.
        /// </summary>
        private string bgName;

        /// <summary>
        /// pauseBg and mutedBg act the same way. Either one silences the background, and music
        /// resumes only when both are off.
        /// </summary>
        private bool pauseBg;

        private bool mutedBg;

        /// <summary>
        /// Playback offset in seconds, used whenever the track is started or restarted.
        /// </summary>
        private float pausePosition;

        //单利模式
        private static AudioUtils intance = new AudioUtils();

        //单利获取实例
        public static AudioUtils getIntance()
        {
            return intance;
        }

        public bool useQiniuUrlToLoad { get; set; }

        /// <summary>
        /// 震动开关(存在PlayerRefUtils)
        /// </summary>
        public bool isVibratorOpen
        {
            get
            {
                return PlayerRefUtils.getVibratorIsOpen();
            }
        }

        public bool pauseBackground
        {
            get
            {
                return pauseBg;
            }
            set
            {
                // Setting the same value again does nothing, so repeated pause calls do not
                // restart fades.
                if (pauseBg == value)
                    return;
                pauseBg = value;
                // While muted the music is already stopped, and un-pausing must not start it;
                // unmuting will.
                if (mutedBg)
                    return;
                if (pauseBg)
                {
                    if (backgroundSource != null && backgroundSource.isPlaying)
                    {
                        // Pausing fades out instead of stopping at once. When the fade ends,
                        // fadeOutCountDownOver saves the position and stops the source.
                        startFadingCountDown();
                    }
                }
                else
                {
                    // Plays the saved track again from pausePosition with a fade-in.
                    playBackgroundMusic(bgName, pausePosition);
                }
            }
        }

        public bool mutedBackground
        {
            get
            {
                return mutedBg;
            }
            set
            {
                // Same rules as pauseBackground, with the roles of the two flags swapped.
                if (mutedBg == value)
                    return;
                mutedBg = value;
                if (pauseBg)
                    return;
                if (mutedBg)
                {
                    if (backgroundSource != null && backgroundSource.isPlaying)
                    {
                        startFadingCountDown();
                    }
                }
                else
                {
                    playBackgroundMusic(bgName, pausePosition);
                }
            }
        }

        /// <summary>
        /// 创建背景音乐音频
        /// </summary>
        /// <param name="name"></param>
        public void playBackgroundMusic(string name, float _startTime = 0f)
        {
            // A request for the track that is already playing is ignored, so calling this
            // repeatedly does not restart it.
            if (bgName == name)
            {
                if (backgroundSource != null && backgroundSource.isPlaying)
                {
                    return;
                }
            }

            bgName = name;
            // The start time is saved even while paused or muted, so un-pausing or un-muting resumes
            // from this offset.
            pausePosition = _startTime;
            // While paused or muted, only the name and offset are stored.
            if (pauseBg || mutedBg)
            {
                return;
            }
            if (backgroundSource == null)
            {
                startAudioResource();
            }
            // If another track is still audible it is faded out first. fadeOutCountDownOver then
            // starts bgName, which now holds the new name, with a fade-in.
            if (backgroundSource.isPlaying)
            {
                startFadingCountDown();
            }
            else if (bgName != null)
            {
                // Playback starts at volume 0, and the fade-in timer raises it to bgVolume.
                playAndFadIn(bgName, 0);
                startFadInCountDown();
            }

        }

        /// <summary>
        /// 修改背景音乐音量
        /// </summary>
        public float bgVolume
        {
            get
            {
                return _bgVolume;
            }
            set
            {
                // Clamped to the range 0 to 1: for example 1.5 becomes 1 and -0.2 becomes 0.
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }
                _bgVolume = value;
                if (fadingCountDown == 0 && backgroundSource != null)
                {
                    backgroundSource.volume = value;
                }
                // Volume drives pausing. 0 pauses the music, and any positive value un-pauses it,
                // which also clears a pause set directly through pauseBackground.
                if (value == 0)
                {
                    pauseBackground = true;
                }
                else
                {
                    pauseBackground = false;
                }
            }
        }

        /// <summary>
        /// 修改音效音量
        /// </summary>
        public float sfxVolume
        {
            get
            {
                return _sfxVolume;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }
                _sfxVolume = value;
                // Unlike the background, the effect source takes the new volume at once. One-shots
                // are also given sfxVolume as their scale when they are played.
                if (soundSource != null)
                {
                    soundSource.volume = value;
                }
            }
        }

        /// <summary>
        /// 创建背景音频，循环播放
        /// </summary>
        /// <param name="musicFilePath"></param>
        /// <param name="volume"></param>
        void playAndFadIn(string musicFilePath, float volume = 1f)
        {
            if (pauseBg)
            {
                return;
            }
            // The clip is fetched through ResourceUtils each time playback starts or restarts.
            backgroundSource.clip = __asClip(musicFilePath);
            backgroundSource.volume = volume;
            // Playback is scheduled 0.1 s ahead, and time is set straight after, so the track
            // begins at pausePosition.
            backgroundSource.PlayDelayed(0.1f);
            if (pausePosition > 0)
            {
                backgroundSource.time = pausePosition;
            }
            else
            {
                backgroundSource.time = 0;
            }
        }

        /// <summary>
        /// 开启淡出 计时器.
        /// </summary>
        void startFadingCountDown()
        {
            // Any running fade is stopped first. Fade-in and fade-out share fadingCountDown, so
            // only one fade timer exists at a time.
            if (fadingCountDown > 0)
            {
                TimerUtils.getInstance().StopTimer(fadingCountDown);
            }
            fadingCountDown = TimerUtils.getInstance().StartTimer(fadeInTime, fadeOutCountDownOver, refreshFadeOut, Time.fixedDeltaTime);
        }

        /// <summary>
        /// 开启淡入 计时器.
        /// </summary>
        void startFadInCountDown()
        {
            if (fadingCountDown > 0)
            {
                TimerUtils.getInstance().StopTimer(fadingCountDown);
            }
            fadingCountDown = TimerUtils.getInstance().StartTimer(fadeInTime, fadInCountDownOver, refreshFadIn, Time.fixedDeltaTime);
        }

        void refreshFadIn(float leaveTime)
        {
            // Each tick adds bgVolume divided by the number of ticks in fadeInTime. Example:
            // bgVolume 0.6 and fixedDeltaTime 0.02 give 0.6 / 50 = 0.012 per tick, reaching 0.6
            // after 50 ticks, about 1 s.
            backgroundSource.volume = Mathf.Min(bgVolume, backgroundSource.volume + (bgVolume / (fadeInTime / Time.fixedDeltaTime)));
            // The timer is stopped as soon as the target is reached instead of running to its end.
            if (backgroundSource.volume >= bgVolume)
            {
                TimerUtils.getInstance().StopTimer(fadingCountDown);
                fadInCountDownOver();
            }
        }

        /// <summary>
        /// 淡入完成回调.
        /// </summary>
        void fadInCountDownOver()
        {
            fadingCountDown = 0;
        }

        void refreshFadeOut(float delay)
        {
            // Each step is bgVolume divided by the ticks in fadeOutTime. Example: bgVolume 0.6 and
            // fixedDeltaTime 0.02 give 0.6 / 25 = 0.024 per tick, about 0.5 s from full volume to
            // silence.
            backgroundSource.volume = Mathf.Max(0, backgroundSource.volume - (bgVolume / (fadeOutTime / Time.fixedDeltaTime)));
            if (backgroundSource.volume <= 0)
            {
                TimerUtils.getInstance().StopTimer(fadingCountDown);
                fadeOutCountDownOver();
            }
        }

        /// <summary>
        /// 淡出完成回调.
        /// </summary>
        void fadeOutCountDownOver()
        {
            fadingCountDown = 0;

            // The fade-out was for a pause or mute. The position is saved and the source stopped
            // so that resuming continues from the same point.
            if (pauseBg || mutedBg)
            {
                if (backgroundSource.isPlaying)
                {
                    pausePosition = backgroundSource.time;
                    backgroundSource.Stop();
                }
                return;
            }
            if (bgName == null)
            {
                return;
            }
            // Otherwise the fade-out was a track change, and the new bgName starts with a fade-in.
            playAndFadIn(bgName, 0);
            startFadInCountDown();
        }

        /// <summary>
        /// 创建播放音效 播放一次
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public void playSoundEffect(string name)
        {
            // With the effects volume at 0, nothing is loaded or played.
            if (sfxVolume <= 0)
            {
                return;
            }
            //创建soundsource
            if (soundSource == null)
            {
                startSoundResource();
            }
            AudioClip __asClip_ = __asClip(name);
            if (__asClip_ != null)
            {
                // PlayOneShot lets several effects overlap on the one source.
                soundSource.PlayOneShot(__asClip_, sfxVolume);
            }
        }

        /// <summary>
        /// A call with only a name resolves to the overload above, because C# prefers the candidate
        /// that needs no default arguments. This overload is reached only when isLoopMusic or
        /// startTime is passed.
        /// </summary>
        public void playSoundEffect(string name, bool isLoopMusic = false, float startTime = 0)
        {
            if (sfxVolume <= 0)
            {
                return;
            }
            //创建soundsource
            if (soundSource == null)
            {
                startSoundResource();
            }
            AudioClip __asClip_ = __asClip(name);
            if (__asClip_ != null)
            {
                if (isLoopMusic)
                {
                    // A looped effect occupies the source's own clip, so only one can loop at a
                    // time; one-shots keep playing alongside it.
                    soundSource.loop = true;
                    soundSource.clip = __asClip_;
                    soundSource.time = startTime;
                    soundSource.Play();
                }
                else
                {
                    soundSource.PlayOneShot(__asClip_, sfxVolume);
                }
            }
        }

        /// <summary>
        /// 停止播放当前音效
        /// </summary>
        /// <param name="deleteClip"></param>
        public void stopSoundEffect(bool deleteClip = true)
        {
            if (soundSource != null)
            {
                // Stop also ends one-shots. Passing false only turns looping off, so the current
                // pass plays to its end.
                if (deleteClip)
                {
                    soundSource.Stop();
                }
                else
                {
                    soundSource.loop = false;
                }
            }
        }

        public void stopCurSoundEffect()
        {
            if (soundSource != null && soundSource.isPlaying)
            {
                soundSource.Stop();
            }
        }

        /// <summary>
        /// 初始化背景声音播放资源
        /// </summary>
        void startAudioResource()
        {
            if (gameObject == null)
            {
                // Shares its name with the sound-effect path; both sources end up on this one
                // object.
                gameObject = new GameObject("backgroundGameObject");
            }
            if (backgroundSource == null)
            {
                AudioSource tmp0 = gameObject.AddComponent<AudioSource>();
                tmp0.playOnAwake = true;
                tmp0.loop = true;
                tmp0.volume = bgVolume;
                backgroundSource = tmp0;
            }
        }

        /// <summary>
        /// 初始化音效声音播放资源
        /// </summary>
        void startSoundResource()
        {
            if (gameObject == null)
            {
                gameObject = new GameObject("backgroundGameObject");
            }
            if (soundSource == null)
            {
                AudioSource tmp0 = gameObject.AddComponent<AudioSource>();
                tmp0.playOnAwake = true;
                tmp0.loop = false;
                tmp0.volume = sfxVolume;
                soundSource = tmp0;
            }
        }

        //顺序播放同时多个音乐
        public void playMultiSoundEffects(string[] names, MultiSoundCompleteCallback callback = null)
        {
            // The sequence starts in the constructor and then moves forward on its own timer, so
            // no reference to the instance needs to be kept.
            MultiSound multiSound = new MultiSound(names);
            if (callback != null)
            {
                multiSound.multiSoundComplete += callback;
                // With no clip to play it completes inside its constructor, before the callback is added.
                if (multiSound.complete)
                {
                    callback();
                }
            }
        }

        private AudioClip __asClip(string url)
        {
            return ResourceUtils.getResFromFreePath<AudioClip>(url);
        }
    }

    /// <summary>
    /// 顺序播放同时多个音频.
    /// </summary>
    class MultiSound
    {
        //用于播放多个音乐
        private static GameObject backgroundGameObject;
        /// <summary>
        /// Pool of idle sources shared by all MultiSound sequences. A source is taken out while a
        /// clip plays and put back when it stops, so sequences running in parallel each get their
        /// own source.
        /// </summary>
        private static List<AudioSource> musicSources = null;

        private AudioSource curPlayingMusicSource = null;
        public MultiSoundCompleteCallback multiSoundComplete;

        //获取音源播放音乐
        private static AudioSource getMusicSource()
        {
            if (musicSources.Count > 0)
            {
                AudioSource _source = musicSources[0];
                musicSources.RemoveAt(0);
                return _source;
            }
            else
            {
                // When the pool is empty, a new non-looping source is added to the shared object.
                AudioSource tmp0 = backgroundGameObject.AddComponent<AudioSource>();
                tmp0.playOnAwake = true;
                tmp0.loop = false;
                return tmp0;
            }
        }
        private string[] names;
        private int index;
        private int timerId;
        private bool isCompleted;
        public bool complete
        {
            get
            {
                return isCompleted;
            }
        }

        private void start()
        {
            if (timerId == 0)
            {
                // Polls every fixedDeltaTime. With a duration of float.MaxValue, it runs until
                // deleteTimerInterval stops it.
                timerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, playerRefresh, Time.fixedDeltaTime);
            }
        }
        private void begin()
        {
            if (backgroundGameObject == null)
            {
                startResource();
            }
            index = 0;
            playMusic();
        }

        private void startResource()
        {
            if (backgroundGameObject == null)
            {
                backgroundGameObject = new GameObject("backgroundMultiGameObject");
                musicSources = new List<AudioSource>();
            }
        }

        private void deleteTimerInterval()
        {
            if (timerId > 0)
            {
                TimerUtils.getInstance().StopTimer(timerId);
                timerId = 0;
            }
        }

        private void playerRefresh(float val)
        {
            if (curPlayingMusicSource == null)
            {
                index++;
                playMusic();
                return;
            }

            // A source that has stopped goes back to the pool and the next name is played.
            if (!curPlayingMusicSource.isPlaying)
            {
                musicSources.Add(curPlayingMusicSource);
                index++;
                playMusic();
            }
        }
        /// <summary>
        /// Plays names[index]. Names whose clip cannot be loaded are skipped by recursion, so one
        /// call may move past several entries. Example: with three names and the second missing,
        /// when the first ends, index 1 is skipped and index 2 plays.
        /// </summary>
        private void playMusic()
        {
            // Past the last name, the sequence is marked complete, polling stops and the callback
            // fires. With an empty array this happens inside the constructor.
            if (index >= names.Length)
            {
                isCompleted = true;
                deleteTimerInterval();
                if (multiSoundComplete != null)
                    multiSoundComplete();
                return;
            }
            AudioClip clip = ResourceUtils.getResFromFreePath<AudioClip>(names[index]);
            if (clip != null)
            {
                start();
                curPlayingMusicSource = getMusicSource();
                curPlayingMusicSource.PlayOneShot(clip, AudioUtils.getIntance().sfxVolume);
            }
            else
            {
                index++;
                playMusic();
            }
        }

        public MultiSound(string[] _names)
        {
            names = _names;
            begin();
        }
    }
}
