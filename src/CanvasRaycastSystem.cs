/*
 * Dispatches clicks to CanvasRaycaster components in drawing order. When flagged, it collects
 * every CanvasRaycaster in the scene and sorts them by sorting layer and order. Each frame it then
 * asks them, topmost first, to handle the click, stopping at the first that reports success. With
 * UseOnlyGamePlaying set, nothing runs unless the game has started and is not paused. Nothing runs
 * while RayHitTest.IsOccasionalEnable is false.
 */
using System.Collections.Generic;
using aa;
using UnityEngine;

public class CanvasRaycastSystem : MonoBehaviour
{

    public bool UseOnlyGamePlaying = true;
    void Update()
    {
        if (this.UseOnlyGamePlaying)
        {
            var gameData = CommonModel.Instance;
            if (!gameData.gameStartPlaying || gameData.isPause )
            {
                return;
            }
        }
        if (RayHitTest.IsOccasionalEnable)
        {
            if (isRefreshSort)
            {
                isRefreshSort = false;
                this.onRefreshSort();
            }
            this.onCheckClick();
        }
    }
    
    private List<Helper> raycasterList = new List<Helper>();
    /// <summary>
    /// Static so any raycaster can request a rebuild; starting true makes the first active frame
    /// build the list.
    /// </summary>
    private static bool isRefreshSort = true;//防止没来得及
    public static void CheckRefresh()
    {
        isRefreshSort = true;
    }

    /// <summary>
    /// 更新排序,添加或者删掉一个raycaster逻辑
    /// </summary>
     void onRefreshSort()
    {
        CanvasRaycaster[] raycasters = Object.FindObjectsOfType<CanvasRaycaster>();

        raycasterList.Clear();
        for (var i = 0; i < raycasters.Length; i++)
        {
            Helper helper = new Helper();
            CanvasRaycaster raycaster = raycasters[i];
            helper.raycaster = raycaster;
            helper.layerId = SortingLayer.GetLayerValueFromID(raycaster.Canvas.sortingLayerID);
            // The index term keeps canvases with equal order in the order FindObjectsOfType
            // returned them: order 2 at index 3 gives 2 * 2147483647 + 0.0003.
            helper.sortKey = raycaster.Canvas.sortingOrder * (double)int.MaxValue + i * 0.0001f;//因为sortingOrder排序只会相对于同个layer,所以也要加上sortingLayerID 
            raycasterList.Add(helper);
        }

        if (raycasterList.Count > 1)
        {
            raycasterList.Sort(new SortCompare());
        }
       
    }


    private void onCheckClick()
    {
        int count = raycasterList.Count;
        if (count == 0)
        {
            return;
        }

        //倒序，拦截事件
        for (var i = count - 1; i >= 0; i--)
        {
            var helper = raycasterList[i];
            // A destroyed raycaster ends this frame's dispatch and forces a rebuild next frame.
            if (null == helper.raycaster || null == helper.raycaster.gameObject)//说明销毁了
            {
                isRefreshSort = true;//下次检测刷新
                return;
            }
            // Inactive raycasters are skipped; a true CheckClick keeps lower canvases from seeing
            // the click.
            if (helper.raycaster.gameObject.activeInHierarchy)
            {
                if (helper.raycaster.CheckClick())
                {
                    break;
                }
            }
        }
    }
}
class Helper
{
    public CanvasRaycaster raycaster;
    public int layerId;
    public double sortKey;
}

class SortCompare : IComparer<Helper>
{
    /// <summary>
    /// Sorts by the layer's render order first, then by the combined order key, both ascending, so the topmost
    /// canvas ends up last.
    /// </summary>
    public int Compare(Helper x, Helper y)
    {
        if (x.layerId < y.layerId)
        {
            return -1;
        }

        if (x.layerId > y.layerId)
        {
            return 1;
        }

        if (x.sortKey < y.sortKey)
        {
            return -1;
        }
        else if (x.sortKey > y.sortKey)
        {
            return 1;
        }

        return 0;
    }
}
