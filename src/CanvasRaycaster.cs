/*
 * Wraps a GraphicRaycaster so a component can test a screen position against one canvas's UI,
 * optionally ignoring transparent Image pixels. Awake either adds its own Canvas and
 * GraphicRaycaster or takes them from this object or the nearest ancestor with a GraphicRaycaster.
 * The HitTest overloads share one PointerEventData and one result list, clearing and refilling
 * them on each call. CanvasRaycastSystem orders instances by canvas and calls CheckClick, which
 * subclasses override to handle input, returning true to stop lower canvases.
 */
using System.Collections.Generic;
using aa;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UGUI射线检测，替换GraphicsRaycaster，根据UI的遮挡关系排序
/// </summary>
public class CanvasRaycaster : ModelMessageCarer
{
    protected GraphicRaycaster graphicRaycaster;

    public Canvas Canvas { get; private set; }
    protected PointerEventData pointerEventData;
    
    public List<RaycastResult> raycastResults;

    /// <summary>
    /// 独立Graphics的射线检测，否则GraphicRaycaster要挂在Canvas一起，使用graphicsRaycast要把Canvas的GameObject置灰
    /// </summary>
    public bool IndependentGraphicsRaycast;

    public bool IgnoreImageTransparentPixels;

    /// <summary>
    /// Never assigned, so it keeps its default value; handed out when nothing counts as a hit.
    /// </summary>
    private static RaycastResult defaultRaycastResult;

    protected override void Awake()
    {
        base.Awake();

        pointerEventData = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();

        if (IndependentGraphicsRaycast)
        {
            this.Canvas = this.gameObject.AddComponent<Canvas>();
            this.graphicRaycaster = this.gameObject.AddComponent<GraphicRaycaster>();
        }
        else
        {
            this.Canvas = this.GetComponent<Canvas>();
            this.graphicRaycaster = this.GetComponent<GraphicRaycaster>();
        }

        // Climbs the parents until one has a GraphicRaycaster, taking that parent's Canvas as
        // well; with no such parent, graphicRaycaster stays null.
        if (this.graphicRaycaster == null)
        {
            Transform parent = this.transform.parent;
            while (this.graphicRaycaster == null)
            {
                if (parent == null) break;
                this.Canvas = parent.GetComponent<Canvas>();
                this.graphicRaycaster = parent.GetComponent<GraphicRaycaster>();
                parent = parent.parent;
            }
        }
    }

    protected virtual void Start()
    {
        // Start and OnDestroy both flag CanvasRaycastSystem to rebuild its sorted list.
        CanvasRaycastSystem.CheckRefresh();
    }

    protected void OnDestroy()
    {
        CanvasRaycastSystem.CheckRefresh();
        this.Canvas = null;
        this.graphicRaycaster = null;
        this.pointerEventData = null;
        this.raycastResults = null;
    }

    /// <summary>
    /// With IgnoreImageTransparentPixels set, only a graphic without an Image or an opaque Image
    /// pixel counts as a hit.
    /// </summary>
    public bool HitTest(Vector3 position)
    {
        raycastResults.Clear();
        pointerEventData.position = position;
        this.graphicRaycaster.Raycast(pointerEventData, raycastResults);

        if (this.IgnoreImageTransparentPixels)
        {
            RaycastResult beRaycastedResult;
            return HitTest(position,raycastResults, out beRaycastedResult);
        }
        else
        {
            return raycastResults.Count > 0;
        }
        
    }
    /// <summary>
    /// Hands back the first raw result when pixel testing is off, otherwise the first result that
    /// passes the pixel test.
    /// </summary>
    public bool HitTest(Vector3 position,out GameObject obj)
    {
        raycastResults.Clear();
        pointerEventData.position = position;
        this.graphicRaycaster.Raycast(pointerEventData, raycastResults);

        if (raycastResults.Count > 0)
        {
            RaycastResult beRaycastedResult;
            if (this.IgnoreImageTransparentPixels && HitTest(position, raycastResults, out beRaycastedResult))
            {
                obj = beRaycastedResult.gameObject;//如果有点中才能取值
                return true;
            }
            // With pixel testing on but no opaque hit, nothing is hit.
            obj = this.IgnoreImageTransparentPixels ? null : raycastResults[0].gameObject;
        }
        else
        {
            obj = null;
        }
        return obj != null;
    }
    public bool HitTest(Vector3 position, out RaycastResult raycastResult)
    {
        raycastResults.Clear();
        pointerEventData.position = position;
        this.graphicRaycaster.Raycast(pointerEventData, raycastResults);

        if (raycastResults.Count > 0)
        {
            if (this.IgnoreImageTransparentPixels)
            {
                return HitTest(position, raycastResults, out raycastResult);
            }
            else
            {
                raycastResult = raycastResults[0];
            }
            
        }
        else
        {
            raycastResult = defaultRaycastResult;
        }
        // With pixel testing off this is the raw hit count; with it on, the pixel test's result
        // was already returned above.
        return raycastResults.Count > 0;
    }

    /// <summary>
    /// 点击像素检测
    /// </summary>
    /// <returns></returns>
    private bool HitTest(Vector3 position, List<RaycastResult> results,out RaycastResult raycastResult)
    {
        // Takes the first result, in raycast order, that counts: no Image counts at once, an Image
        // lacking a sprite or texture is skipped, and otherwise the pixel under the position must
        // have alpha above 0.
        raycastResult = defaultRaycastResult;
        for (var i = 0; i < results.Count; i++)
        {
            RaycastResult result = results[i];
            Image image = result.gameObject.GetComponent<Image>();
            if (null == image)
            {
                raycastResult = result;
                return true;
            }

            if (null == image.sprite) continue;

            if (null == image.sprite.texture) continue;

            Texture2D texture2D = image.sprite.texture;
            Vector2 size = image.rectTransform.sizeDelta;
            // Finds the image's top-left corner in top-down screen coordinates, then the click's
            // offset from it. With height 1080, pivot (0.5, 0.5), size 100x100 and the pivot at
            // screen (500, 300), the corner is (450, 730). A click at (460, 340) then gives testX
            // 10 and testY 1080 - 340 - 730 = 10.
            Vector3 imageScreenPos = Camera.main.WorldToScreenPoint(result.gameObject.transform.position);
            imageScreenPos.y = Screen.currentResolution.height - imageScreenPos.y;
            imageScreenPos.x -= image.rectTransform.pivot.x * size.x;
            imageScreenPos.y -= (1 - image.rectTransform.pivot.y) * size.y;
            int testX = (int)(position.x - imageScreenPos.x);
            int testY = (int)(Screen.currentResolution.height - position.y - imageScreenPos.y);

            // Outside the image's rect, so the next result is tried.
            if (testX < 0 || testY < 0 || testX >= size.x || testY >= size.y)
                continue;

            // GetPixel needs the texture to be readable; its rows count from the bottom.
            Color col = texture2D.GetPixel(testX, (int)size.y - 1 - testY);
            if (col.a > 0)
            {
                raycastResult = result;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 子类重写，接收事件
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckClick()
    {
        // The base handles nothing, so the system moves on to lower canvases.
        return false;
    }

}
