/*
 * Lets a background Button close its panel: a click calls onCloseBtnClick on the parent's
 * IModalView, if a parent exists and has one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModalPanelBg : MonoBehaviour
{
    private Button btn;
    void Start()
    {
        btn = this.GetComponent<Button>();
        if (btn != null)
        {
            btn.onClick.AddListener(onClick);
        }
    }

    private void onClick()
    {
        Transform tip = this.transform.parent;
        if (tip == null) return;
        IModalView view = tip.GetComponent<IModalView>();
        if (null != view)
        {
            view.onCloseBtnClick();
        }
    }
}
