/*
 * Plays one looping background track and short sound effects through two AudioSources added to
 * this object, looking clips up by name in a map built from the Audios array in Awake. A music
 * volume of 0 switches music off through IsMusicUnable, which saves the playback position;
 * switching music back on resumes from it. PlayMusic, StopPlayMusic and StartPlayMusic share
 * currentAudioName and temp_time for this. Effects go through PlayActionOneShort or PlayAction,
 * which create the effects source on first use and do nothing while the effects volume is zero or
 * effects are off.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays looping background music on one source and sound effects on a second source. Volumes are
/// clamped to 0..PlayerRefUtils.VOLUMN_MULTIPLE.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    /// <summary>
    /// Host for the created AudioSources; Awake points it at this GameObject, so a new
    /// "AudioTempPlayer" object is only made if it is null.
    /// </summary>
    private GameObject instanceAudio;
    private AudioSource playerMusics;
    private AudioSource playerActions;
    /// <summary>
    /// Name of the last requested music clip, kept while music is off so that re-enabling music can
    /// resume the same track.
    /// </summary>
    private string currentAudioName;
    private bool isMusicUnable;
    private bool isActionUnable;
    /// <summary>
    /// Music position in seconds to start from; set by PlayMusic and overwritten with the current
    /// position when music is switched off.
    /// </summary>
    private float temp_time;
    public AudioClip[] Audios;
    /// <summary>
    /// Set in Awake, so the last AudioPlayer to wake is the one reached through it.
    /// </summary>
    public static AudioPlayer instance;

    /// <summary>
    /// 背景音乐的游戏音效
    /// </summary>
    public float PlayerMusicValue
    {
        get
        {
            return playerMusicValue;
        }
        set
        {
            // The value is clamped into 0..VOLUMN_MULTIPLE before it is stored and applied, e.g.
            // -0.5 becomes 0.
            if (value < 0)
            {
                value = 0;
            }
            else if (value > PlayerRefUtils.VOLUMN_MULTIPLE)
            {
                value = PlayerRefUtils.VOLUMN_MULTIPLE;
            }
            playerMusicValue = value;
            if (playerMusics != null)
            {
                playerMusics.volume = value;
            }
            // Volume 0 turns music off, stopping it and saving the position; any positive value
            // turns it back on, which restarts the saved track.
            if (value == 0)
            {
                IsMusicUnable = true;
                return;
            }
            IsMusicUnable = false;
        }
    }
    /// <summary>
    /// 非背景音乐的实际音效
    /// </summary>
    public float PlayerActionValue
    {
        get
        {
            return playerActionValue;
        }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > PlayerRefUtils.VOLUMN_MULTIPLE)
            {
                value = PlayerRefUtils.VOLUMN_MULTIPLE;
            }
            // Unlike music, a zero effects volume does not toggle IsActionUnable; the play methods
            // check the volume themselves.
            playerActionValue = value;
            if (playerActions != null)
            {
                playerActions.volume = value;
            }
        }
    }
    /// <summary>
    /// 背景音乐是否可用
    /// </summary>
    public bool IsMusicUnable
    {
        get
        {
            return isMusicUnable;
        }
        set
        {
            // Assigning the current value is ignored, so turning music on twice does not restart
            // it.
            if (isMusicUnable == value)
            {
                return;
            }
            isMusicUnable = value;
            if (isMusicUnable)
            {
                if (playerMusics != null && playerMusics.isPlaying)
                {
                    StopPlayMusic();
                }
            }
            else
            {
                // Resumes the remembered track at temp_time; with no track remembered, PlayMusic
                // only creates the source.
                PlayMusic(currentAudioName, temp_time);
            }
        }
    }

    /// <summary>
    /// 动作音乐开关
    /// </summary>
    public bool IsActionUnable
    {
        get
        {
            return isActionUnable;
        }
        set
        {
            if (isActionUnable == value)
            {
                return;
            }
            isActionUnable = value;
            // Switching effects back on restarts nothing; only later play calls are affected.
            if (isActionUnable)
            {
                StopAllAction();
            }
        }
    }

    /// <summary>
    /// 播放一个可循环的背景音乐
    /// </summary>
    /// <param name="name"></param>
    /// <param name="time"></param>
    public void PlayMusic(string name, float time = 0)
    {
        // Requesting the track that is already playing does nothing and keeps its position.
        if (currentAudioName == name && playerMusics != null && playerMusics.isPlaying)
        {
            return;
        }
        // The name and start time are recorded before the off check, so they take effect once
        // music is enabled.
        currentAudioName = name;
        temp_time = time;
        if (IsMusicUnable)
        {
            return;
        }

        if (playerMusics == null)
        {
            CreateMusicAudioPlayer();
        }

        // With music on, StopPlayMusic starts the newly recorded name, so playing "a" and then
        // calling PlayMusic("b") switches to "b" through this branch.
        if (playerMusics.isPlaying)
        {
            StopPlayMusic();
            return;
        }
        if (currentAudioName != null)
        {
            StartPlayMusic(currentAudioName);
        }
    }

    private void StartPlayMusic(string name)
    {
        if (IsMusicUnable)
        {
            return;
        }
        playerMusics.clip = getAudioClip(name);
        playerMusics.volume = PlayerMusicValue;
        // Playback starts after 0.1 s; the position set below is the start point within the clip.
        playerMusics.PlayDelayed(0.1f);
        if (temp_time > 0)
        {
            playerMusics.time = temp_time;
            return;
        }
        playerMusics.time = 0;

    }

    /// <summary>
    /// 暂停当前背景音乐
    /// </summary>
    private void StopPlayMusic()
    {
        // It only really stops, saving the position, when music is off; otherwise it restarts the
        // current clip.
        if (IsMusicUnable)
        {
            if (playerMusics.isPlaying)
            {
                // Keeps the position so that re-enabling music resumes where it stopped.
                temp_time = playerMusics.time;
                playerMusics.Stop();
            }
            return;
        }
        if (currentAudioName != null)
        {
            StartPlayMusic(currentAudioName);
        }

    }

    /// <summary>
    /// 播放一次的音效
    /// 使用tempAudioSource.PlayOneShot不可控制多段播放，声音会跳过
    /// </summary>
    /// <param name="name"></param>
    public void PlayActionOneShort(string name)
    {
        // Returns before any source is created when the volume is zero or effects are off.
        if (PlayerActionValue <= 0 || IsActionUnable)
        {
            return;
        }

        if (playerActions == null)
        {
            CreateActionAudioPlayer();
        }

        AudioClip audioClip = getAudioClip(name);
        if (audioClip != null)
        {
            // The current effects volume is passed as the one-shot volume scale.
            playerActions.PlayOneShot(audioClip, PlayerActionValue);
        }
    }

    /// <summary>
    /// 播放重复播放音乐
    /// </summary>
    /// <param name="name"></param>
    /// <param name="time"></param>
    public void PlayActionOneShortRepeats(string name, float time)
    {
        // Throttles each clip name separately: with time 1, a play at 10.0 s blocks further calls
        // until 11.0 s, and blocked calls do not move the timestamp.
        if (lastTimeMap.ContainsKey(name))
        {
            if (Time.time - lastTimeMap[name] < time)
            {
                return;
            }
        }
        // The timestamp is recorded even if PlayActionOneShort then returns early because of the
        // volume or the switch.
        lastTimeMap[name] = Time.time;

        PlayActionOneShort(name);
    }

    /// <summary>
    /// 语音播报: the announcement is the clip named by its text, played as a sound effect.
    /// </summary>
    /// <param name="text"></param>
    public void PlayAnnouncement(string text)
    {
        PlayActionOneShort(text);
    }

    /// <summary>
    /// 播放action动作可控
    /// </summary>
    /// <param name="name"></param>
    public void PlayAction(string name, bool isLoop, float time = 0)
    {
        if (PlayerActionValue <= 0 || IsActionUnable)
        {
            return;
        }

        if (playerActions == null)
        {
            CreateActionAudioPlayer();
        }

        AudioClip audioClip = getAudioClip(name);
        if (audioClip != null)
        {
            // A looping sound becomes the clip of the single effects source, so one looping effect
            // runs at a time; StopAction ends it.
            if (isLoop)
            {
                playerActions.loop = true;
                playerActions.clip = audioClip;
                playerActions.time = time;
                playerActions.Play();
            }
            else
            {
                playerActions.PlayOneShot(audioClip, PlayerActionValue);
            }
        }
    }

    public void StopAction(bool isStop=true)
    {
        if (playerActions == null)
        {
            return;
        }
        // isStop false lets the current pass of the loop finish instead of cutting it off.
        if (isStop)
        {
            playerActions.Stop();
        }
        else
        {
            playerActions.loop = false;
        }
    }

    public void StopAllAction()
    {
        if (playerActions != null && playerActions.isPlaying)
        {
            playerActions.Stop();
        }
    }

    /// <summary>
    /// 创建背景音效播放器对象
    /// </summary>
    private void CreateMusicAudioPlayer()
    {
        if (instanceAudio == null)
        {
            instanceAudio = new GameObject("AudioTempPlayer");
        }
        if (playerMusics == null)
        {
            AudioSource source = instanceAudio.AddComponent<AudioSource>();
            source.playOnAwake = true;
            source.loop = true;
            source.volume = PlayerMusicValue;
            playerMusics = source;
        }
    }

    /// <summary>
    /// 创建动作音乐播放器
    /// </summary>
    private void CreateActionAudioPlayer()
    {
        if (instanceAudio == null)
        {
            instanceAudio = new GameObject("AudioTempPlayer");
        }
        if (playerActions == null)
        {
            AudioSource source = instanceAudio.AddComponent<AudioSource>();
            source.playOnAwake = true;
            source.loop = false;
            source.volume = PlayerActionValue;
            playerActions = source;
        }
    }

    /// <summary>
    /// 通过缓存获取音乐片段
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private AudioClip getAudioClip(string name)
    {
        // audioMap is null only after OnDestroy.
        if (audioMap == null)
        {
            return null;
        }
        if (audioMap.ContainsKey(name))
        {
            return audioMap[name];
        }
        Debug.LogError("没有该音频片段" + name);
        return null;
    }

    void Awake()
    {
        // Clips are keyed by their asset name; when names repeat, the later entry in Audios wins.
        foreach (AudioClip clip in Audios)
        {
            audioMap[clip.name] = clip;
        }
        instance = this;
        instanceAudio = gameObject;
    }

    void Start()
    {
        // Going through the setters clamps the saved values and, for a saved music volume of 0,
        // switches music off.
        PlayerMusicValue = PlayerRefUtils.backgroundMusicVolumn;
        PlayerActionValue = PlayerRefUtils.effectSoundVolumn;
        // Sets every AudioSource in the scene but the music to the effects volume.
        UpdateAllAudioSourcesVolume(PlayerActionValue);
    }

    /// <summary>
    /// 统一修改音效
    /// </summary>
    /// <param name="volume"></param>
    private void UpdateAllAudioSourcesVolume(float volume)
    {
        AudioSource[] sources = FindObjectsOfType<AudioSource>();

        for (int index = 0; index < sources.Length; index++)
        {
            // Only sources found at this moment are changed; the music source keeps the music
            // volume if it already exists.
            if (sources[index] != playerMusics) sources[index].volume = volume;
        }
    }

    /// <summary>
    /// Full-volume defaults used until Start applies the saved volumes.
    /// </summary>
    private float playerMusicValue = 1;
    private float playerActionValue = 1;
    /// <summary>
    /// Last play time per clip name, in Time.time seconds, for PlayActionOneShortRepeats.
    /// </summary>
    Dictionary<string, float> lastTimeMap = new Dictionary<string, float>();
    Dictionary<string, AudioClip> audioMap = new Dictionary<string, AudioClip>();

    private void OnDestroy()
    {
        Audios = null;
        audioMap.Clear();
        audioMap = null;
    }
}
