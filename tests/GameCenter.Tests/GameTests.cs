/*
 * Covers the menu scene, the sprite and particle effects, the round, game-over and score widgets,
 * the audio players and the licence and trial flow, all driven by stepping the engine. StartMenu
 * starts the menu scene and runs two engine seconds first. Tests mark the Debug log's length and
 * read only the later lines through LogSince. StartWithSoundBundle swaps AssetBundle.Contents for
 * generated clips of a given length, and each audio test puts the old value back in its finally
 * block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common;
using component;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameCenter.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Path prefix of the main menu's buttons under the menu canvas.
        /// </summary>
        const string Menu = "GameMenu/Canvas/MainMenu/";

        static MainMenu StartMenu()
        {
            Runtime.Start(Scenes.Menu);
            Engine.Run(2f);
            return Object.FindObjectOfType<MainMenu>();
        }

        static string[] LogSince(int mark)
        {
            return Debug.Snapshot().Skip(mark).ToArray();
        }

        static Sprite Blank(int width, int height)
        {
            return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        }

        [Fact]
        public void GameButtonPlaysItsEffectAndSoundThenLoadsItsScene()
        {
            var menu = StartMenu();
            var mark = Debug.Snapshot().Length;
            // The click has to hit GameBtn2, start its particle effect and start the AudioPlayer's
            // sound.
            Assert.True(Scenes.Click(Menu + "GameBtn2"));
            Assert.True(menu.GameBtn2.GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.True(AudioPlayer.instance.GetComponent<AudioSource>().isPlaying);
            // The scene load comes between 1.4 and 1.6 seconds after the click, after the effect
            // has had time to play.
            Engine.Run(1.4f);
            Assert.DoesNotContain("[scene] load 2", LogSince(mark));
            Engine.Run(0.2f);
            Assert.Contains("[scene] load 2", LogSince(mark));
        }

        [Fact]
        public void RefusedPressLeavesTheButtonsUsable()
        {
            var menu = StartMenu();
            // StartExitGame puts the model into exiting, so the GameBtn1 press is refused.
            // GameBtn3 still plays its effect afterwards, but no scene loads in the next two
            // seconds.
            CommonModel.Instance.StartExitGame();
            var mark = Debug.Snapshot().Length;
            Scenes.Click(Menu + "GameBtn1");
            Scenes.Click(Menu + "GameBtn3");
            Assert.True(menu.GameBtn3.GetComponentInChildren<ParticleSystem>().isPlaying);
            Engine.Run(2f);
            Assert.DoesNotContain(LogSince(mark), l => l.StartsWith("[scene] load"));
        }

        [Fact]
        public void F1TogglesTheSettingsPanelOnFramesWithoutAFixedStep()
        {
            var menu = StartMenu();
            // One 0.01 s step is enough to open the panel, and a second one closes it, so the key
            // is acted on within the frame.
            Input.QueueKey(KeyCode.F1);
            Engine.Step(0.01f);
            Assert.True(menu.GameSettingAdjustor.activeSelf);
            Input.QueueKey(KeyCode.F1);
            Engine.Step(0.01f);
            Assert.False(menu.GameSettingAdjustor.activeSelf);
        }

        [Fact]
        public void BackClosesTheSettingsPanelThenQuits()
        {
            var menu = StartMenu();
            Input.QueueKey(KeyCode.F1);
            Engine.Step(0.02f);
            // The first back event only closes the settings panel; the second requests the quit.
            CommonModel.Instance.Event(aa.a.bd());
            Assert.False(menu.GameSettingAdjustor.activeSelf);
            Assert.False(Engine.QuitRequested);
            CommonModel.Instance.Event(aa.a.bd());
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void MenuBackgroundEffectsRun()
        {
            Runtime.Start(Scenes.Menu);
            Engine.Step(0.02f);
            var cloud = GameObject.Find("GameMenu/Canvas/Cloud/Cloud1").transform.localPosition;
            var character = GameObject.Find("GameMenu/Canvas/Character").transform;
            var start = character.localPosition;
            // Seven engine seconds give the clouds and the character time to move and the scene
            // loading time to finish.
            Engine.Run(7f);
            // The background is stretched to the menu's full width and height.
            Assert.Equal(new Vector2(MenuScene.Width, MenuScene.Height), ((RectTransform)GameObject.Find("GameMenu/Canvas/Background").transform).sizeDelta);
            Assert.NotEqual(cloud, GameObject.Find("GameMenu/Canvas/Cloud/Cloud1").transform.localPosition);
            Assert.NotEqual(start, character.localPosition);
            Assert.True(Object.FindObjectOfType<SceneLoading>().complete);
            Assert.NotEmpty(GameObject.Find(Menu + "Stars").GetComponentsInChildren<ShiningStar>());
            Assert.NotEmpty(GameObject.Find("GameMenu/Canvas/StarGroup").GetComponentsInChildren<ShiningStar>());
            Assert.NotEmpty(GameObject.Find("GameMenu/Canvas/SnowFall").GetComponentsInChildren<SnowItem>());
            Assert.NotEmpty(GameObject.Find("GameMenu/Canvas/Fireworks").GetComponentsInChildren<Fireworks>());
        }

        [Fact]
        public void FarSnowFlakesStaySmallerThanNearOnes()
        {
            // Starts scene "1" so that a flake can be created outside the menu.
            Runtime.Start("1");
            var go = new GameObject("flake", typeof(RectTransform));
            go.AddComponent<Image>();
            var flake = go.AddComponent<SnowItem>();
            for (int i = 0; i < 20; i++)
            {
                // Init is repeated twenty times and checked after each call: the scale must stay
                // between half of the 0.75 given (0.375) and the full 0.75.
                flake.Init(Blank(20, 20), Vector3.zero, 0.75f);
                Assert.InRange(go.transform.localScale.x, 0.375f, 0.75f);
            }
        }

        /// <summary>
        /// The animation end event is named by a hidden string, which answers its own name here
        /// (README); this receiver passes that event on to the effect's AnimationEnd.
        /// </summary>
        class EndEventReceiver : MonoBehaviour
        {
            /// <summary>
            /// The clip's end event calls this method. SendMessage then reaches AnimationEnd on
            /// every component of this object, whichever effect type it carries.
            /// </summary>
            void EndEventName()
            {
                SendMessage("AnimationEnd");
            }
        }

        [Fact]
        public void SpriteEffectsSharingAClipEachEndOnce()
        {
            Runtime.Start("1");
            // All four objects share one looping 1 s clip.
            var controller = new RuntimeAnimatorController("burst", new AnimationClip("burst", 1f, true));
            var ends = new int[4];
            for (int i = 0; i < 4; i++)
            {
                int k = i;
                var go = new GameObject("burst" + i);
                go.AddComponent<Animator>().runtimeAnimatorController = controller;
                go.AddComponent<EndEventReceiver>();
                // Even indices get SpriteEffect and odd ones SpriteEffectWithCallback. The local k
                // keeps each lambda on its own slot.
                if (i % 2 == 0) go.AddComponent<SpriteEffect>().CompleteCallback = sender => ends[k]++;
                else go.AddComponent<SpriteEffectWithCallback>().completeHandler = self => ends[k]++;
            }
            Engine.Run(1.5f);
            // After 1.5 s, which passes one loop end, each effect has reported its end exactly
            // once.
            Assert.Equal(new[] { 1, 1, 1, 1 }, ends);
        }

        [Fact]
        public void SpriteKeyframeFiresAtItsShareOfTheState()
        {
            Runtime.Start("1");
            var go = new GameObject("walker");
            go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController("walk", new AnimationClip("walk", 10f, true));
            var effect = go.AddComponent<SpriteEffectWithCallback>();
            float firedAt = -1;
            // A keyframe at 0.5 of a 10 s clip should fire near 5 s. With 0.1 s steps the test
            // accepts 4.8 to 5.1.
            effect.addKeyframe(0.5f, (self, arg) => firedAt = Time.time);
            Engine.Run(6f, 0.1f);
            Assert.InRange(firedAt, 4.8f, 5.1f);
        }

        [Fact]
        public void ParticleEffectFiresItsKeyframeThenCompletesOnce()
        {
            Runtime.Start("1");
            var go = new GameObject("sparks");
            // The object is kept inactive while the duration, the keyframe and the handler are
            // set, so the effect starts only once all of them are in place.
            go.SetActive(false);
            var main = go.AddComponent<ParticleSystem>().main;
            main.duration = 1f;
            var effect = go.AddComponent<ParticleEffect>();
            effect.AutoDisable = true;
            var got = new List<string>();
            // Time is rounded to tenths, so a firing at 0.5 s reads "half at 0.5".
            effect.addKeyframe(0.5f, (self, arg) => got.Add("half at " + Mathf.Round(Time.time * 10) / 10));
            effect.completeHandler = self => got.Add("done");
            go.SetActive(true);
            Engine.Run(3f);
            Assert.Equal(new[] { "half at 0.5", "done" }, got);
            // With AutoDisable set, the effect turns its object off after completing.
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void RoundIntroShowsTheRoundThenLeavesAsDoesGameOver()
        {
            Runtime.Start("2");
            // The model's scene rotation has reached its second round.
            _ = CommonModel.Instance.MachGameSceneId;
            _ = CommonModel.Instance.MachGameSceneId;

            var start = WidgetScene.RoundIntro();
            var intro = start.gameObject;
            var over = WidgetScene.GameOver().gameObject;

            Engine.Step(0.02f);
            // On the second round, the second round image shows the second index sprite.
            Assert.Same(start.RoundIndexSprites[1], start.Rounds[1].GetComponent<Image>().sprite);
            Engine.Run(3f);
            // Unity's == reports a destroyed object as null: both widgets still exist at 3 s and
            // both are gone by 4.5 s.
            Assert.True(intro != null && over != null);
            Engine.Run(1.5f);
            Assert.True(intro == null && over == null);
        }

        [Fact]
        public void ScoreShowsSignedDigitsThenShrinksAway()
        {
            Runtime.Start("1");
            var score = WidgetScene.Score();
            var go = score.gameObject;
            var sheet = go.GetComponent<SpriteSheet>();

            score.UpdateScoreView(42);
            var shown = go.GetComponentsInChildren<SpriteRenderer>().Select(r => r.sprite);
            // The score 42 shows three sprites: sheet index 10 for the sign, then the digits 4 and
            // 2.
            Assert.Equal(new[] { sheet.sprites[10], sheet.sprites[4], sheet.sprites[2] }, shown);
            // The score still exists at 0.7 s and has shrunk away by 0.9 s.
            Engine.Run(0.7f);
            Assert.True(go != null);
            Engine.Run(0.2f);
            Assert.True(go == null);
        }

        [Fact]
        public void FishGiftShowsTheFishNameCutToEightCharacters()
        {
            var gift = new FishGiftData(new proto.p_fish_info { id = 7, name = "0123456789" });
            // fischID is unsigned, hence 7u.
            Assert.Equal(7u, gift.fischID);
            // A name of ten characters is cut to eight and followed by "...". A name of exactly
            // eight characters is left unchanged.
            Assert.Equal("01234567...", gift.fishName);
            Assert.Equal("01234567", new FishGiftData(new proto.p_fish_info { name = "01234567" }).fishName);
        }

        [Fact]
        public void AudioPlayerTakesItsVolumesFromPreferences()
        {
            Runtime.Start(Scenes.Menu);
            // The preferences are set before the first step, which is when the AudioPlayer reads
            // them.
            PlayerRefUtils.backgroundMusicVolumn = 0.4f;
            PlayerRefUtils.effectSoundVolumn = 0.6f;
            var ambience = new GameObject("Ambience").AddComponent<AudioSource>();
            // The "Ambience" source is kept across scene loads and is expected to take the effect
            // volume of 0.6.
            Object.DontDestroyOnLoad(ambience.gameObject);
            Engine.Step(0.02f);
            var player = AudioPlayer.instance;
            player.PlayMusic(aa.a.l());
            var music = player.GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            Assert.Equal(0.4f, music.volume);
            Assert.Equal(0.6f, player.PlayerActionValue);
            Assert.Equal(0.6f, ambience.volume);
        }

        [Fact]
        public void EffectsSwitchSilencesTheEffectsAndLeavesTheMusic()
        {
            Runtime.Start(Scenes.Menu);
            Engine.Step(0.02f);
            var player = AudioPlayer.instance;
            player.PlayMusic(aa.a.l());
            player.PlayActionOneShort(aa.a.bc());
            // Judging by the asserts, the first source plays the music and the second plays the
            // effects.
            var sources = player.GetComponents<AudioSource>();
            // While IsActionUnable is set, an effect request leaves the effect source silent but
            // does not stop the music.
            player.IsActionUnable = true;
            player.PlayActionOneShort(aa.a.bc());
            Assert.True(sources[0].isPlaying);
            Assert.False(sources[1].isPlaying);
            player.IsActionUnable = false;
            player.PlayActionOneShort(aa.a.bc());
            Assert.True(sources[0].isPlaying);
            Assert.True(sources[1].isPlaying);
        }

        /// <summary>
        /// The menu scene with the sound bundle beside its data folder, holding a clip of that
        /// length under each name asked; answers what to put back when done.
        /// </summary>
        static System.Func<string, string, System.Type, Object> StartWithSoundBundle(float clipSeconds)
        {
            Runtime.Start(Scenes.Menu);
            Engine.Step(0.02f);
            // A new process would hold a fresh sound manager (its singleton is made eagerly).
            typeof(AudioUtils).GetField("intance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, System.Activator.CreateInstance(typeof(AudioUtils), true));
            Directory.CreateDirectory(Path.GetDirectoryName(ResourceUtils.getFreePath));
            // A one-byte file at the free path is enough for the bundle to be found.
            File.WriteAllBytes(ResourceUtils.getFreePath, new byte[1]);
            var contents = AssetBundle.Contents;
            // Every AudioClip request is answered with a clip of the given length named as asked;
            // every other type gets null. The previous function is returned so the caller can
            // restore it.
            AssetBundle.Contents = (path, name, type) => type == typeof(AudioClip) ? new AudioClip(name, clipSeconds) : null;
            return contents;
        }

        [Fact]
        public void BackgroundMusicFadesInAndChangesTrackThroughAFade()
        {
            var contents = StartWithSoundBundle(30f);
            try
            {
                var audio = AudioUtils.getIntance();
                audio.playBackgroundMusic(ResourceUtils.HALL);
                var source = GameObject.Find("backgroundGameObject").GetComponent<AudioSource>();
                Engine.Run(0.5f);
                // The music fades in: about half volume at 0.5 s and full volume by 1.1 s.
                Assert.InRange(source.volume, 0.4f, 0.6f);
                Engine.Run(0.6f);
                Assert.Equal(1f, source.volume);

                audio.playBackgroundMusic(ResourceUtils.SCENE);
                // During the change the old track keeps playing for at least 0.3 s. By 1.8 s the
                // new track plays at full volume.
                Engine.Run(0.3f);
                Assert.Equal(ResourceUtils.HALL, source.clip.name);
                Engine.Run(1.5f);
                Assert.Equal(ResourceUtils.SCENE, source.clip.name);
                Assert.Equal(1f, source.volume);
            }
            finally
            {
                AssetBundle.Contents = contents;
            }
        }

        [Fact]
        public void MultiSoundPlaysItsClipsInTurnThenCallsBack()
        {
            var contents = StartWithSoundBundle(1f);
            try
            {
                bool done = false;
                AudioUtils.getIntance().playMultiSoundEffects(new[] { ResourceUtils.LOGIN, ResourceUtils.HALL }, () => done = true);
                // Two 1 s clips play in turn, so the callback has not fired at 1.5 s but fires
                // within the next second.
                Engine.Run(1.5f);
                Assert.False(done);
                Assert.True(Engine.RunUntil(() => done, 1f));
            }
            finally
            {
                AssetBundle.Contents = contents;
            }
        }

        [Fact]
        public void MutedMusicStaysSilentTillUnmutedAndAnEmptySoundListStillCallsBack()
        {
            var contents = StartWithSoundBundle(30f);
            try
            {
                var audio = AudioUtils.getIntance();
                audio.mutedBackground = true;
                audio.playBackgroundMusic(ResourceUtils.HALL);
                Engine.Run(1.2f);
                var music = GameObject.Find("backgroundGameObject")?.GetComponent<AudioSource>();
                // While muted, the background object is either missing or silent.
                Assert.False(music != null && music.isPlaying);
                audio.mutedBackground = false;
                Engine.Run(1.2f);
                Assert.True(GameObject.Find("backgroundGameObject").GetComponent<AudioSource>().isPlaying);

                bool done = false;
                // An empty list calls back at once, with no step needed.
                audio.playMultiSoundEffects(new string[0], () => done = true);
                Assert.True(done);
            }
            finally
            {
                AssetBundle.Contents = contents;
            }
        }

        [Fact]
        public void LicenceChecksRefuseAndThePanelPassesOnAsItStarts()
        {
            // The menu's start opens at the licence panel; a click before its Start runs.
            Runtime.Start(Scenes.Menu);
            // A fresh process has no click block left by an earlier press.
            RayHitTest.SetOvertime(0f);
            var panel = Object.FindObjectOfType<ActiveLicensePanel>();

            // The debug phone makes no trial timer off debug mode; the network check refuses it.
            panel.textInput.text = Language.onlyretry();
            // Per the existing comment, the click lands before the panel's Start. The check
            // refuses the debug phone number, shows the second check message and creates no
            // TestRuntime, but the phone number is still stored in LoginModel.
            Scenes.Click("Canvas/ActiveLicensePanel/loginBtn");
            Assert.Equal(Language.check_messange2(), panel.textMsg.text);
            Assert.Null(Object.FindObjectOfType<TestRuntime>());
            Assert.Equal(Language.onlyretry(), model.login.LoginModel.instance().phoneNumber);

            var mark = Debug.Snapshot().Length;
            // One step later the menu scene loads again, and this time it holds the MainMenu
            // instead of the licence panel.
            Engine.Step(0.02f);
            Assert.Contains("[scene] load " + Scenes.Menu, LogSince(mark));
            Assert.Null(Object.FindObjectOfType<ActiveLicensePanel>());
            Assert.NotNull(Object.FindObjectOfType<MainMenu>());
        }

        [Fact]
        public void TrialTimerEndsTheProgramAfterItsTime()
        {
            Runtime.Start("1");
            // As the licence panel's debug branch makes it; a scene load follows before its Start.
            new GameObject(Language.Debug()).AddComponent<TestRuntime>();
            UnityEngine.SceneManagement.SceneManager.LoadScene(2);
            // Stepping one second at a time, there is no quit by 1799 s.
            Engine.Run(1799f, 1f);
            Assert.False(Engine.QuitRequested);
            // The quit must come within 1805 more seconds. Time.time must lie between 1803 and
            // 3604, which is 1799 plus 1805.
            Assert.True(Engine.RunUntil(() => Engine.QuitRequested, 1805f, 1f));
            Assert.InRange(Time.time, 1803f, 3604f);
        }
    }
}
