/*
 * Collects GameObjects handed over by other code and, when the message returned by aa.a.bg()
 * arrives, unloads any held sprites and audio clips and destroys the registered objects. The purge
 * runs only once, because the list is set to null afterwards and later RegisterGC calls are then
 * ignored. When this component is destroyed, it asks Unity to unload unused assets and forces a
 * full garbage collection.
 */
using Globe;
using System.Collections.Generic;
using UnityEngine;

public class AssetsGC : ModelMessageCarer
{
    Sprite[] sprites;
    AudioClip[] clips;
    void Start()
    {
    }

    /// <summary>
    /// 登记GameObject to be destroy.
    /// </summary>
    public void RegisterGC(GameObject go, params GameObject[] more)
    {
        if (list == null) return;
        // go is added even when null, and StartGC skips null entries.
        list.Add(go);
        if (more != null && more.Length > 0)
            list.AddRange(more);
    }

    public void RegisterGC(GameObject[] go_array)
    {
        if (list == null) return;
        list.AddRange(go_array);
    }
    List<GameObject> list = new List<GameObject>();


    public override string[] interests => new string[] { aa.a.bg() };

    public override void handleMessage(string message)
    {
        if (message == aa.a.bg())
        {
            StartGC();
        }
    }

    private void StartGC()
    {
        if (sprites != null)
        {
            for (int i = 0, imax = sprites.Length; i < imax; i++)
            {
                if (sprites[i] != null)
                {
                    Resources.UnloadAsset(sprites[i]);
                }
            }
            sprites = null;
        }
        if (clips != null)
        {
            for (int i = 0, imax = clips.Length; i < imax; i++)
            {
                if (clips[i] != null)
                {
                    Resources.UnloadAsset(clips[i]);
                }
            }
            clips = null;
        }
        if (list != null)
        {
            for (int i = 0, imax = list.Count; i < imax; i++)
            {
                if (list[i] != null)
                {
                    // DestroyImmediate removes the object now rather than at the end of the frame,
                    // so it is gone before the purge returns.
                    DestroyImmediate(list[i]);
                }
            }
            list.Clear();
            // With the list null, both RegisterGC overloads return early from now on.
            list = null;
        }
    }

    protected void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
