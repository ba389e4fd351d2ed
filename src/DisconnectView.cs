/*
 * Shows a disconnect panel loaded from Resources onto the tip layer. The panel is created on the
 * first show and kept afterwards. Clicking the Button on its root hides it again.
 */
using UnityEngine;
using UnityEngine.UI;
using aa;
/// <summary>
/// 网络断开响应界面
/// </summary>
public class DisconnectView : MonoBehaviour
{
    private Button btn;
 
    void Awake()
    {
        Transform tr = this.transform;
        btn = tr.GetComponent<Button>();
        btn.onClick.AddListener(onClick);
    }

    private void onClick()
    {
        DisconnectView.hideDisconnect();
    }

    private static DisconnectView _instance;
    public static void showDisconnect()
    {
        if (DisconnectView._instance == null)
        {
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("ui/disconnect_panel"), Vector3.zero, Quaternion.identity);
            LayerManager.GetInstance().MoveToLayer(obj.transform, LayerType.LAYER_TIP);
            DisconnectView._instance = obj.GetComponent<DisconnectView>();
        }

        // Showing only reactivates, so repeated calls while visible do nothing.
        if (!DisconnectView._instance.isActiveAndEnabled)
        {
            DisconnectView._instance.gameObject.SetActive(true);
        }
    }

    public static void hideDisconnect()
    {
        // Does nothing if the panel was never created or is already hidden.
        if (DisconnectView._instance != null && DisconnectView._instance.isActiveAndEnabled)
        {
            DisconnectView._instance.gameObject.SetActive(false);
        }
    }
}
