/*
 * Keeps a CanvasScaler in scale-with-screen-size mode and picks the dimension it matches. A screen
 * wider than the reference aspect matches height, a narrower one matches width, and an equal
 * aspect leaves the setting as it was. This reruns on every size change reported by a
 * ContentSizeFitterWithEvent on the same object, which is added if missing. Fullscreen enter and
 * exit messages switch the resolution.
 */
using UnityEngine;
using UnityEngine.UI;
using aa;
public class CanvasScalerFitter : ModelMessageCarer
{
    private CanvasScaler canvasScaler;
    
    protected override void Awake()
    {
        base.Awake();

        canvasScaler = base.transform.GetComponent<CanvasScaler>();
        
        ContentSizeFitterWithEvent csf = base.gameObject.GetComponent<ContentSizeFitterWithEvent>();
        if (null == csf){
            csf = base.gameObject.AddComponent<ContentSizeFitterWithEvent>();
        }
        csf.onResize += onResize;

        this.changeScaler();
    }
    private void onResize(Transform tr)
    {
        this.changeScaler();
    }

    private void changeScaler()
    {
        Vector2 resolution = canvasScaler.referenceResolution;

        if (canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        }
        // Reference 1920x1080 (1.78) on a 2560x1080 screen (2.37) sets 1 to match height; on
        // 1024x768 (1.33) it sets 0 to match width.
        if ((float)Screen.width / (float)Screen.height > resolution.x / resolution.y)
        {
            if (canvasScaler.matchWidthOrHeight != 1)
            {
                canvasScaler.matchWidthOrHeight = 1;
            }
        }
        else if ((float)Screen.width / (float)Screen.height < resolution.x / resolution.y)
        {
            if (canvasScaler.matchWidthOrHeight != 0)
            {
                canvasScaler.matchWidthOrHeight = 0;
            }
        }
    }

    public override string[] interests
    {
        get
        {
            return new[] { ModelMessageType.FULLSCREEN_EXIT, ModelMessageType.FULLSCREEN_ENTER };
        }
    }
    public override void handleMessage(string name)
    {
        if (name == ModelMessageType.FULLSCREEN_EXIT)
        {
            // Leaving fullscreen opens a window at the reference resolution; entering uses the
            // display's current resolution.
            if (Screen.fullScreen)
            {
                Vector2 resolution = canvasScaler.referenceResolution;
                Screen.SetResolution((int)resolution.x, (int)resolution.y, false);
            }
        }
        else if (name == ModelMessageType.FULLSCREEN_ENTER)
        {
            if (!Screen.fullScreen)
            {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            }
        }
    }
}
