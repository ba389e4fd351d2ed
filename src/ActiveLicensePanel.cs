/*
 * Gates entry to the game behind a numeric check result. A result of 0 always leads to
 * LoadGameData, which asks CommonModel for the loading scene and destroys the panel. Every other
 * code shows a message, and unknown codes get their value appended in hexadecimal. Start calls
 * LoadGameData straight after clearing the message. Button clicks pass through
 * RayHitTest.IsOvertime, and the network branch then sets a two-second overtime.
 */
using model;
using model.login;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ActiveLicensePanel : CanvasRaycaster
{
    readonly string userName = Language.activelicensepanel();
    readonly int SignCode = 10001;

    public UnityEngine.UI.Button loginBtn;
    public UnityEngine.UI.InputField textInput;
    public UnityEngine.UI.Text textMsg;

    /// <summary>
    /// Static, so once CheckCanActiveUse sets it the flag stays set across scene loads and panel
    /// instances.
    /// </summary>
    static bool hasChecked;

    protected override void Awake()
    {
        base.Awake();

        loginBtn.onClick.AddListener(OnLoginClick);
    }

    void OnLoginClick()
    {
        // Drops clicks while RayHitTest reports an overtime, which the network branch of
        // OnLoginClick2 sets for 2 seconds after each attempt.
        if (RayHitTest.IsOvertime) return;

        OnLoginClick2();
    }

    protected override void Start()
    {
        base.Start();

        textMsg.text = Language.empty();
        LoadGameData();
    }

    void CheckCanActiveUse()
    {
        // Prefills the input with the stored phone number so a returning user sees it again.
        string phone = LoginModel.instance().phoneNumber;
        if (string.IsNullOrEmpty(phone))
        {
            textInput.text = Language.empty();
        }
        else
        {
            textInput.text = phone;
        }
        // Example: a result of 255 is not 0, 1 or -1, so the final branch appends "ff" from
        // Convert.ToString(result, 16).
        long result = AndroidInterface.CheckIExpression(userName, SignCode);
        hasChecked = true;
        if (result == 0L)
        {
            LoadGameData();
        }
        else if(result == 1L)
        {
            textMsg.text = Language.check_messange1();
        }
        else if(result == -1L)
        {
            textMsg.text = Language.check_messange2();
        }
        else
        {
            textMsg.text = Language.check_messange3() + Convert.ToString(result, 16);
        }
    }
    
    void OnLoginClick2()
    {
        string phone = textInput.text;
        if (string.IsNullOrEmpty(phone))
        {
            textMsg.text = Language.empty();
        }
        else if(AndroidInterface.isDebugMode && phone == Language.onlyretry() && FindObjectOfType<TestRuntime>() == null)
        {
            GameObject obj = new GameObject(Language.Debug());
            obj.AddComponent<TestRuntime>();
            LoadGameData();
        }
        else
        {
            textMsg.text = Language.sign_in_to();
            // Stored before the network check, so CheckCanActiveUse can prefill it later.
            LoginModel.instance().phoneNumber = phone;
            long result = AndroidInterface.NetCheckIExpression(phone);
            if (result == 0L)
            {
                LoadGameData();
            }
            else if (result == -1L)
            {
                textMsg.text = Language.check_messange2();
            }
            else if (result == 64L)
            {
                textMsg.text = Language.check_messange4();
            }
            else
            {
                textMsg.text = Language.check_messange5() + Convert.ToString(result, 16);
            }
            // Runs on every network outcome, including success, so OnLoginClick ignores clicks for
            // the next 2 seconds.
            RayHitTest.SetOvertime(2f);
        }
    }

    void LoadGameData()
    {
        // The panel is destroyed right after the scene request, so it handles no further clicks or
        // checks.
        CommonModel.Instance.LoginToLoadingScene();
        Destroy(gameObject);
    }
}
