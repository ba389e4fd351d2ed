/*
 * Runs the main menu. Awake starts dropping pooled stars, and Start wires the three game buttons,
 * slides the title and buttons into view and starts pulsing random objects. A button press plays
 * its particles and, if CommonModel allows, plays a sound and loads the scene whose build index is
 * the button number 1.5 s later. The message from aa.a.bd() closes the settings panel if it is
 * open and otherwise quits, while F1 toggles that panel.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenu : ModelMessageCarer
{
    // === 依赖的UI元素 ===
    public RectTransform Title;

    public Button GameBtn1;
    public Button GameBtn2;
    public Button GameBtn3;

    /// <summary>
    /// Set by a game button press and cleared again when the model refuses it, so only one game
    /// loads.
    /// </summary>
    bool isStartingGame;


    public Transform[] ScaleTweenObjects;

    public GameObject[] StarPrefabs;
    public Transform StarContainer;


    // === 变量和方法 ===
    protected override void Awake()
    {
        base.Awake();
        StartCoroutine(StarDrop());
    }
    void Start()
    {
        GameBtn1.onClick.AddListener(OnGame1Click);
        GameBtn2.onClick.AddListener(OnGame2Click);
        GameBtn3.onClick.AddListener(OnGame3Click);

        PlayEntranceTweens();
        if (ScaleTweenObjects.Length != 0)
            StartCoroutine(PulseRandomObjects());
    }


    private void PlayEntranceTweens()
    {
        var rt = transform as RectTransform;
        var tp = Title.localPosition;
        // The title starts above its place, e.g. y 200 and height 80 start it at 380, and it
        // slides back to 200 after a 0.5 s delay.
        var h = tp.y + Title.rect.height + 100;
        var to = tp.y;
        var dur = 0.5f;
        tp.y = h;
        Title.localPosition = tp;
        Title.DOLocalMoveY(to, dur).SetDelay(dur);

        var btns = new RectTransform[] { GameBtn1.transform as RectTransform, GameBtn2.transform as RectTransform, GameBtn3.transform as RectTransform };

        for (var i = 0; i < btns.Length; i++)
        {
            var btn = btns[i];
            var btnPos = btn.localPosition;
            // Puts the button just below the bottom edge, e.g. a parent height of 1080 and a
            // button height of 100 at scale 1 give -590.
            var h2 = -(rt.rect.height + btn.rect.height * btn.localScale.x) / 2;
            var o2 = btnPos.y;
            btnPos.y = h2;
            btn.localPosition = btnPos;
            // Delays of 0.5, 0.65 and 0.8 s stagger the buttons, and OutBack overshoots slightly
            // before settling.
            btn.DOLocalMoveY(o2, 0.75f).SetDelay(dur + 0.15f * i)
            .SetEase(Ease.OutBack);
        }

    }
    IEnumerator PulseRandomObjects()
    {
        do
        {
            yield return new WaitForSeconds(Random.Range(.5f, 1.5f));
            var i = Random.Range(0, ScaleTweenObjects.Length);
            Transform t = ScaleTweenObjects[i];
            // Skips an object that is still tweening so two pulse sequences never overlap on it.
            if (!DOTween.IsTweening(t))
            {
                // The int Random.Range excludes its upper bound, giving 1 to 3 pulses of 2 s each.
                int times = Random.Range(1, 4);
                float dur = 1;
                int j = 0;
                for (; j < times; j++)
                {
                    t.DOScale(1.1f, dur);
                    yield return new WaitForSeconds(dur);
                    t.DOScale(1, dur);
                    yield return new WaitForSeconds(dur);
                }
                t = null;
            }
        }
        while (true);
    }

    private void OnGame1Click()
    {
        if (isStartingGame) return;
        isStartingGame = true;
        GameBtn1.GetComponentInChildren<ParticleSystem>().Play();
        JumpGame(1);
    }
    private void OnGame2Click()
    {
        if (isStartingGame) return;
        isStartingGame = true;
        GameBtn2.GetComponentInChildren<ParticleSystem>().Play();

        JumpGame(2);
    }
    private void OnGame3Click()
    {
        if (isStartingGame) return;
        isStartingGame = true;
        GameBtn3.GetComponentInChildren<ParticleSystem>().Play();
        JumpGame(3);
    }

    private void JumpGame(int gameId)
    {
        // When CanStartGame is false the press does nothing, and the buttons take presses again.
        if (!CommonModel.Instance.CanStartGame) { isStartingGame = false; return; }
        AudioPlayer.instance.PlayActionOneShort(aa.a.bc());
        StartCoroutine(JumpGameThread(gameId));
    }

    IEnumerator JumpGameThread(int gameId)
    {
        yield return new WaitForSeconds(1.5f);
        // gameId is used directly as the scene build index.
        SceneManager.LoadScene(gameId);
    }

    IEnumerator StarDrop()
    {
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            Instantiate();
            yield return new WaitForSeconds(.35f);
        }

        void Instantiate()
        {
            // The int Random.Range keeps index below the length, but it needs at least one prefab.
            var index = Random.Range(0, StarPrefabs.Length);
            var prefab = StarPrefabs[index];
            var go = Globe.GameObjectPool.instance.CreateInstance(prefab.name, prefab, StarContainer);
            var star = go.GetComponent<ShiningStar>();
            var rt = transform as RectTransform;
            var rt2 = go.transform as RectTransform;
            var rect = rt.rect;
            var rect2 = rt2.rect;
            Vector3 pos;
            // The offset is at most half the free space, so the star stays inside the menu, e.g.
            // widths of 1920 and 100 give x in [-910, 910].
            pos.x = (rect.width - rect2.width) / 2 * Random.Range(-1f, 1f);
            pos.y = (rect.height - rect2.height) / 2 * Random.Range(-1f, 1f);
            pos.z = 0;
            go.transform.localPosition = pos;
            star.Create();
        }
    }

    public override string[] interests => new string[] { aa.a.bd() };
    public override void handleMessage(string message)
    {
        if (message == aa.a.bd())
        {
            OnKeyDown();
        }
    }

    private void OnKeyDown()
    {
        // The back message first closes an open settings panel and quits only when no panel is
        // open.
        if (GameSettingAdjustor.activeSelf)
        {
            AdjustGameSetting(GameSettingAdjustor, false);
            return;
        }
        Application.Quit();
    }


    public GameObject GameSettingAdjustor;
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            AdjustGameSetting(GameSettingAdjustor, !GameSettingAdjustor.activeSelf);
        }
    }
    private void AdjustGameSetting(GameObject go, bool b)
    {
        if (b)
        {
            // A panel that is already shown is hidden before go is shown.
            if (GameSettingAdjustor.activeSelf)
            {
                GameSettingAdjustor.gameObject.SetActive(false);
            }
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }
}
