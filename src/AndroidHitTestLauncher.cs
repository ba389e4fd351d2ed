/*
 * Starts camera-based hit detection once per application run. A static flag lets only the first
 * instance proceed, and later copies destroy themselves. With useTcpCameraDetect false, Start
 * takes the tuner path, which opens and then initialises the camera. The TCP path instead builds a
 * TcpCameraHitTestInput whose callbacks feed UpdateMsg and OnOriginalMessageFeedBack. Both paths
 * wait a second and start the TCP camera on two ports; on failure they show a toast and exit after
 * three seconds.
 */
using Globe;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AndroidHitTestLauncher : MonoBehaviour
{
    public static readonly bool useTcpCameraDetect = false;
    private readonly int portNumber = 6380;
    private readonly int portNumber2 = 37216;

    /// <summary>
    /// False by default, so messages accumulate in history but MsgText is not updated.
    /// </summary>
    bool showMsg = false;
    string history = Language.empty();
    string orginal = Language.empty();
    /// <summary>
    /// Static, so it outlives scene loads and a launcher placed in a reloaded scene destroys
    /// itself.
    /// </summary>
    static bool isDone = false;

    public Text MsgText;

    IHitTestInput hitInput;

    void Start()
    {
        if (!isDone)
        {
            isDone = true;
            if (useTcpCameraDetect)
            {
                StartCoroutine(StartTcpJudge());
                // Only the TCP path keeps this object across scene loads, so its coroutine and the
                // callbacks bound to it survive.
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                StartCoroutine(StartTunerJudge());
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator StartTcpJudge()
    {
        yield return new WaitForSeconds(1f);

        bool canStart = AndroidInterface.StartTcpCamera(portNumber, portNumber2);
        if (canStart)
        {
            UpdateMsg(Language.msg_camera_open());
            hitInput = new TcpCameraHitTestInput();
            hitInput.OnCall = OnOriginalMessageFeedBack;
            hitInput.OnPrint = UpdateMsg;
            hitInput.InitialDetectArea();
        }
        else
        {
            AndroidInterface.ShowToast(Language.judge_er());
            yield return new WaitForSeconds(3f);
            AndroidInterface.ExitApplication();
        }
    }

    IEnumerator StartTunerJudge()
    {
        yield return new WaitForSeconds(1f);

        bool canStart = AndroidInterface.StartTcpCamera(portNumber, portNumber2);
        if (canStart)
        {
            AndroidInterface.OpenCamera();
            // OpenCamera and InitCamera are separated by a one-second wait.
            yield return new WaitForSeconds(1f);
            AndroidInterface.InitCamera();
        }
        else
        {
            AndroidInterface.ShowToast(Language.judge_er());
            yield return new WaitForSeconds(3f);
            AndroidInterface.ExitApplication();
        }
    }

    void UpdateMsg(string msg)
    {
        // history only grows; nothing in this class trims it.
        history = history + msg + Language.msg_end();
        if(showMsg)
        {
            ShowMsg();
        }
    }

    void ShowMsg()
    {
        if (MsgText != null)
        {
            MsgText.text = history + orginal;
        }
    }
    
    void ClearMsg()
    {
        if (MsgText != null)
        {
            MsgText.text = Language.empty();
        }
    }

    void OnOriginalMessageFeedBack(System.Collections.Generic.List<Vector2> lst)
    {
        if (lst.Count == 0) return;

        if (showMsg)
        {
            // orginal is rebuilt on every batch. Example: 10 points give the count header, points
            // 0 to 7 each followed by msg_end, then msg_dot in place of the last two.
            orginal = string.Format(Language.msg_original(), lst.Count);
            for (int i = 0; i < lst.Count; i++)
            {
                if (i >= 8)
                {
                    orginal = orginal + Language.msg_dot();
                    break;
                }
                orginal = orginal + lst[i].ToString() + Language.msg_end();
            }
            ShowMsg();
        }
        // Runs for every non-empty list, whether or not showMsg is set.
        RayHitTest.Instance.SetOcasionalPoints(lst);
    }
}
