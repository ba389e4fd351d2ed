using UnityEngine;

/// <summary>
/// Per-prefab state kept by LayerManager between open and close calls.
/// </summary>
public class ResourceLoadOption
{
    public PanelOpenOption OpenOption;
    public GameObject Instance;
    public string[] ClosePanels;
    public LayerType Layer;
    /// <summary>
    /// Set when a close arrives before the instance exists; it stops the pending display.
    /// </summary>
    public bool CancelOpen;
    public float Progress;
    public bool Loaded;
    public Vector3 OriginalPosition;
    /// <summary>
    /// Layers that the slide and blur-scale effects move or scale behind the panel (the first one
    /// only), by LayerType name or object path.
    /// </summary>
    public string[] LayerNames;
    /// <summary>
    /// The blur effect zooms the camera found at the first path and then scales UIRoot back.
    /// </summary>
    public string[] CameraPath;
    public GameObject UIRoot;
    public ResourceLoadOption(PanelOpenOption openOption)
    {
        OpenOption = openOption;
    }

    /// <summary>
    /// These read through to OpenOption, so replacing OpenOption changes them all.
    /// </summary>
    public string PrefabName => OpenOption.PrefabName;
    public bool DestroyWhenClose => OpenOption.DestroyWhenClose;
    public string[] Preloads => OpenOption.Preloads;
    public PanelEffectType OpenEffect => OpenOption.OpenEffect;
    public PanelEffectType CloseEffect => OpenOption.CloseEffect;
    public GameObject srcObject => Instance; // the callers' other name
}
