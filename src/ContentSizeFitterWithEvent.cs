/*
 * Extends ContentSizeFitter to pass its transform to onResize whenever the rect's dimensions
 * change. All handlers are dropped on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentSizeFitterWithEvent : ContentSizeFitter
{
    public OnResize onResize;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (null != this.onResize)
        {
            onResize(this.transform);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (null != this.onResize)
        {
            this.onResize = null;
        }
    }
}
