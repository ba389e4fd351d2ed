/*
 * Controls one shared loading panel with two looks: a spinner for ordinary requests and a
 * background-only view for a disconnect. tryShowLoading picks the look and shows the panel. A
 * disconnect also starts a timer that hides the panel when it fires, and an ordinary request stops
 * that timer. tryHidLoading hides the panel, also showing a timeout tip for any command but the
 * HTTP timeout one, and forceHidLoading just hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using aa;
using common;
/// <summary>
/// loading界面
/// </summary>
public class LoadingView : MonoBehaviour
{
    private GameObject ic_loading;
    private GameObject ic_bg;

    private bool _showLoading = true;
    private int _timeoutTimerId;


    void Awake()
    {
        // Finds the spinner and background children by name, inactive ones included.
        foreach (var tr in this.transform.GetComponentsInChildren<Transform>(true))
        {
            switch (tr.name)
            {
                case "ic_loading":
                    ic_loading = tr.gameObject;
                    break;
                case "ic_bg":
                    ic_bg = tr.gameObject;
                    break;
            }
        }
        this.showIcLoading = this._showLoading;
    }
    /// <summary>
    /// 尝试显示Loading</summary>
    /// <param name="cmd">命令</param>
    public void tryShowLoading(string cmd)
    {
        if (cmd == LoadingProxy.CMD_INNER_DISCONNECT)
        {
            // A disconnect swaps the spinner for the background and starts the hide timer.
            this.resetCountDown(); this.showIcLoading = false;
        }
        else
        {
            this.cancelCountDown();
            this.showIcLoading = true;
        }
        this.showLoading();
    }

    private bool showIcLoading
    {
        get { return this._showLoading; }
        set
        {
            // An unchanged value is ignored, and before the children are found a new value is only
            // stored.
            if (value == this._showLoading) return;

            this._showLoading = value;

            if (null == this.ic_loading) return;

            // Spinner and background always end up opposite: true shows the spinner and hides the
            // background.
            if (this.ic_loading.activeSelf != value)
            {
                this.ic_loading.SetActive(value);
                this.ic_bg.SetActive(!value);
            }
        }
    }

    /// <summary>
    /// 重新倒计时
    /// </summary>
    private void resetCountDown()
    {
        // A timer starts only when none is running, so repeated disconnect commands keep the first
        // deadline.
        if (this._timeoutTimerId == 0) this._timeoutTimerId = TimerUtils.getInstance().StartTimer(3, onCountDownHandler, null);
    }
    /// <summary>
    /// 取消倒计时
    /// </summary>
    private void cancelCountDown()
    {
        // A positive id means a timer is running; zeroing it after stopping lets resetCountDown
        // start a new one.
        if (this._timeoutTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(this._timeoutTimerId);
            this._timeoutTimerId = 0;
        }
    }
    /// <summary>
    /// 倒计时结束
    /// </summary>
    private void onCountDownHandler()
    {
        // Clears the timer id first so a new disconnect can start a new timer.
        this._timeoutTimerId = 0;
        this.forceHidLoading();
    }
    /// <summary>
    /// 尝试关闭loading
    /// </summary>
    /// <param name="cmd">命令</param>
    public void tryHidLoading(string cmd)
    {
        if (cmd == Notification_OfNotifiticationName.DO_NETWORK_GUANBI_HTTP_TIMEOUT)
        {
            // The HTTP timeout command closes the panel.
            this.hideLoading();
        }
        else
        {
            this.hideLoading();
            TipView.ShowTextTip(StringConst.LOADING_TIMEOUT, 2);
        }
    }

    public void forceHidLoading()
    {
        hideLoading();
    }
    private void showLoading()
    {
        // Acts on the shared instance, creating it if needed, rather than on this object.
        if (_instance == null)
        {
            createLoadingView();
        }

        if (!_instance.gameObject.activeSelf)
        {
            _instance.gameObject.SetActive(true);
        }
    }

    private void hideLoading()
    {
        if (_instance != null && _instance.gameObject.activeSelf)
        {
            _instance.gameObject.SetActive(false);
        }
    }
    private static LoadingView _instance;
    public static LoadingView createLoadingView()
    {
        if (_instance == null)
        {
            // Created hidden from Resources on the tip layer; showLoading turns it on.
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("ui/loading_panel"), Vector3.zero, Quaternion.identity);
            LayerManager.GetInstance().MoveToLayer(obj.transform, LayerType.LAYER_TIP);
            _instance = obj.GetComponent<LoadingView>();
            obj.SetActive(false);
        }

        return _instance;
    }

}
