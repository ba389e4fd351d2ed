/*
 * Keeps a name-to-Transform cache of four UI layer roots found in the scene, and reparents views
 * under them. setLayer builds the cache on first use, and initLayerCache throws when any named
 * layer object cannot be found, so all four must exist in the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LayerUtils
{
    public const string LAYER_BASE = "LAYER_BASE";
    public const string LAYER_SECOND = "LAYER_SECOND";
    public const string LAYER_MODAL = "LAYER_MODAL";
    public const string LAYER_TIP = "LAYER_TIP";
    static Dictionary<string, Transform> dict_layer_cache;

    public static void initLayerCache() 
    {
        var names = new string[] { LAYER_BASE, LAYER_SECOND, LAYER_MODAL, LAYER_TIP };
        // The dictionary is assigned before the lookups, so if a later name throws, the partial
        // cache stays in place and setLayer will not rebuild it.
        dict_layer_cache = new Dictionary<string, Transform>();
        foreach (string name in names)
        {
            GameObject layer = GameObject.Find(name);
            if (layer != null)
            {
                layer.GetComponent<CanvasScaler>();
                dict_layer_cache.Add(name, layer.transform);
            }
            else
            {
                throw new System.Exception(string.Format("UI层级{0}不存在，不需要自动创建!", name));
            }
        }
    }

    /// <summary>
    /// 设置层级
    /// </summary>
    /// <param name="view"></param>
    /// <param name="layer"></param>
    public static void setLayer(Transform view, string layer)
    {
        if (dict_layer_cache == null)
        {
            Debug.Log("UI层级未初始化，需要初始化!");
            initLayerCache();
        }
        Transform target = null;
        if (dict_layer_cache.TryGetValue(layer, out target))
        {
            // worldPositionStays false keeps the view's local position, rotation and scale
            // relative to the new layer.
            view.SetParent(target, false);
        }
        else
        {
            throw new System.Exception(string.Format("UI层级{0}不存在，不能添加!", layer));
        }
    }
}
