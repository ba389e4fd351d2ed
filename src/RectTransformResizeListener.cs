/*
 * Forwards each change of this UI element's RectTransform size to an optional callback, passing
 * its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class RectTransformResizeListener : MonoBehaviour {
    public MonoStateCallback OnResizeCallback;

    void OnRectTransformDimensionsChange()
    {
        if (OnResizeCallback!=null)
        {
            OnResizeCallback(this.gameObject);
        }
    }
}
