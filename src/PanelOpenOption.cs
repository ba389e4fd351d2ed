/*
 * Describes how to open one panel: its prefab name, extra assets to load, whether closing destroys
 * the instance, and its open and close effects. LayerManager.LoadPanel compares these by reference
 * and replaces its stored option when a different instance arrives.
 */
using UnityEngine;

public class PanelOpenOption
{
    // 路径
    public string PrefabName = null;
    // 资源列表(会断点下载的)
    public string[] Preloads = null;
    // 关闭时,是否销毁UI实例
    public bool DestroyWhenClose = true;
    // 打开时的动画效果
    public PanelEffectType OpenEffect;
    // 关闭时的动画效果
    public PanelEffectType CloseEffect;
    public PanelOpenOption(string prefabName, string[] preloads = null, bool destroyWhenClose = true, PanelEffectType openEffect = PanelEffectType.none, PanelEffectType closeEffect = PanelEffectType.none)
    {
        this.PrefabName = prefabName;
        this.Preloads = preloads;
        this.DestroyWhenClose = destroyWhenClose;
        this.OpenEffect = openEffect;
        this.CloseEffect = closeEffect;
    }
}
