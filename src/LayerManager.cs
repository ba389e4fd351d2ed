/*
 * Keeps one overlay canvas per LayerType and opens, shows, hides and closes prefab panels under
 * them, tracked by prefab name in a table of ResourceLoadOption records. LoadPanel and OpenPanel
 * fill or reuse a record, then either call DisplayPanel directly or pass it to PanelEffectUtil
 * with DisplayPanel as the callback. Closing follows the same route through HidePanel. Whenever
 * the modal layer changes, RefreshModalMask keeps a dimming mask just under the topmost active
 * modal panel and fades it in or out. Init must run first, since most methods index layerRoots.
 */
using System;
using System.Collections.Generic;
using common;
using UnityEngine;
using UnityEngine.UI;

public class LayerManager
{
    /// <summary>
    /// Alpha of the modal mask colour. RefreshModalMask overwrites it with the topmost modal
    /// panel's topdownoffset when that panel implements IModalPanel.
    /// </summary>
    private float maskAlpha = DefaultMaskAlpha;
    /// <summary>
    /// One root RectTransform per LayerType, filled by Init and null until then.
    /// </summary>
    Dictionary<LayerType, RectTransform> layerRoots;
    /// <summary>
    /// Per-prefab-name state shared by the open, close and preload paths. Entries are added here
    /// but never removed, so a record outlives its instance and keeps its Loaded and CancelOpen
    /// flags.
    /// </summary>
    private Dictionary<string, ResourceLoadOption> loadOptions = new Dictionary<string, ResourceLoadOption>();
    /// <summary>
    /// Maps a panel name to the prefab names of ISubPanel panels that listed it in their
    /// semaphores. Hiding that panel closes or cancels each of them.
    /// </summary>
    private Dictionary<string, List<string>> dependentPanels = new Dictionary<string, List<string>>();
    /// <summary>
    /// When false, open and close skip PanelEffectUtil, and the mask appears and disappears at once
    /// instead of fading.
    /// </summary>
    public bool EffectEnabled { get; set; }
    private bool inputEnabled = true;
    public LayerManager() { }
    private static LayerManager instance = new LayerManager();

    public static LayerManager GetInstance()
    {
        return instance ?? (instance = new LayerManager());
    }

    /// <summary>
    /// Guards Init so it runs only once; later calls return without using their width and height.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// 初始化图层，在程序开始时调用一次就好了
    /// </summary>
    public void Init(int width, int height)
    {
        if (initialized)
        {
            return;
        }
        // Stored before any root is created, because CreateLayerRoot copies it into each
        // CanvasScaler.
        this.referenceResolution = new Vector2(width, height);
        Array allLayers = Enum.GetValues(typeof(LayerType));
        this.layerRoots = new Dictionary<LayerType, RectTransform>();

        // The counter advances only for roots that must be created. For example, three layers with
        // none in the scene get sorting orders 10, 20 and 30 in enum order, while a layer found in
        // the scene keeps its own canvas and uses no slot.
        int i = 0;
        foreach (LayerType item in allLayers)
        {
            string layerName = item.ToString();
            // An existing object whose name equals the enum name is reused as that layer's root,
            // so a scene can supply its own layer canvases.
            var rootTf = GameObject.Find(layerName);
            if (rootTf == null)
            {
                int order = (++i) * 10;
                // The tip layer is built without a GraphicRaycaster, so its canvas takes no
                // pointer input.
                rootTf = CreateLayerRoot(layerName, order, item != LayerType.LAYER_TIP);
            }
            // Roots survive scene loads, and so do the panels parented to them.
            GameObject.DontDestroyOnLoad(rootTf);
            this.layerRoots.Add(item, rootTf.transform as RectTransform);
        }

        // A tip root found in the scene may carry its own raycaster; removing it keeps tips from
        // taking clicks meant for the layers below.
        var gr = this.layerRoots[LayerType.LAYER_TIP].GetComponent<GraphicRaycaster>();
        if (gr != null)
        {
            GameObject.Destroy(gr);
        }

        EffectEnabled = true;
        initialized = true;
    }

    /// <summary>
    /// Builds a screen-space overlay canvas scaled from referenceResolution. matchWidthOrHeight 0
    /// matches width only, so a 1280-wide reference on a 2560-wide screen scales the UI by 2
    /// whatever the height.
    /// </summary>
    private GameObject CreateLayerRoot(string root, int sortingOrder = 0, bool raycaster = true)
    {
        var go = new GameObject(root);
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        var cs = go.AddComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = this.referenceResolution;
        cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        cs.matchWidthOrHeight = 0f;

        if (raycaster)
        {
            go.AddComponent<GraphicRaycaster>();
        }
        go.AddComponent<CanvasScalerFitter>();

        return go;
    }
    private Vector2 referenceResolution;
    private RectTransform modalMask;
    /// <summary>
    /// Unpacks 0xRRGGBB into 0..1 channels; the top byte is ignored and alpha comes separately. For
    /// 0x336699: r = 0x33/255 = 0.2, g = 0x66/255 = 0.4, b = 0x99/255 = 0.6.
    /// </summary>
    private Color ToColor(uint rgb, float alpha)
    {
        float r = ((rgb & 0xff0000) >> 16) / 255f;
        float g = ((rgb & 0xff00) >> 8) / 255f;
        float blue = ((rgb & 0xff)) / 255f;
        return new Color(r, g, blue, alpha);
    }
    public const uint DefaultMaskColor = 0;
    public const float DefaultMaskAlpha = 0.6f;
    private uint maskColor = DefaultMaskColor;
    /// <summary>
    /// Builds the full-screen dimming object once, as a stretched Image under the modal root. Its
    /// Button routes a click on the dimmed area to OnMaskClick, and transition None keeps the
    /// colour from tinting on press.
    /// </summary>
    private void CreateModalMask()
    {
        var modal = new GameObject(aa.a.bed(), typeof(RectTransform));
        this.modalMask = modal.transform as RectTransform;
        this.modalMask.anchorMin = new Vector2(0, 0);
        this.modalMask.anchorMax = new Vector2(1, 1);
        this.modalMask.pivot = new Vector2(0.5f, 0.5f);
        var image = modal.AddComponent<Image>();
        image.color = ToColor(maskColor, maskAlpha);
        var btn = modal.AddComponent<Button>();
        btn.onClick.AddListener(OnMaskClick);
        btn.transition = Selectable.Transition.None;

        // SetParent with false keeps local values. The size is then set from the parent's current
        // rect, so the mask covers the whole modal canvas.
        Transform parent = this.layerRoots[LayerType.LAYER_MODAL];
        this.modalMask.SetParent(parent, false);
        var prt = parent as RectTransform;
        this.modalMask.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, prt.rect.width);
        this.modalMask.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, prt.rect.height);
    }

    private const float FadeDuration = 0.15f;

    /// <summary>
    /// Snaps the mask and its active children to the start alpha, then lets each Graphic cross-fade
    /// toward the end alpha in unscaled time. The renderer alpha multiplies the Image colour, so
    /// maskAlpha stays the ceiling.
    /// </summary>
    private void FadeMask(float fromAlpha, float toAlpha, float duration)
    {
        foreach (var canvasRender in modalMask.GetComponentsInChildren<CanvasRenderer>(false))
        {
            canvasRender.SetAlpha(fromAlpha);

            Graphic graphic = canvasRender.GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.CrossFadeAlpha(toAlpha, duration, true);
            }
        }
    }
    /// <summary>
    /// The renderer alpha multiplier that FadeMask animates, not the alpha of the Image colour.
    /// </summary>
    private float MaskRendererAlpha
    {
        get
        {
            return modalMask.GetComponent<CanvasRenderer>().GetAlpha();
        }
        set
        {
            modalMask.GetComponent<CanvasRenderer>().SetAlpha(value);
        }
    }
    /// <summary>
    /// Nonzero only while a fade-out timer started by HideModalMask is pending.
    /// </summary>
    private int fadeTimerId = 0;
    /// <summary>
    /// With effects on, this starts one fade-out plus a timer of the same length that deactivates
    /// the mask; a second call while that timer runs does nothing. With effects off, it cancels any
    /// pending fade, restores alpha 1 so the next show starts opaque, and deactivates the mask at
    /// once.
    /// </summary>
    private void HideModalMask()
    {
        if (EffectEnabled)
        {
            if (this.modalMask != null && this.modalMask.gameObject.activeSelf)
            {
                if (fadeTimerId == 0)
                {
                    fadeTimerId = TimerUtils.getInstance().StartTimer(FadeDuration, OnMaskFadeOver, null, 1f);
                    FadeMask(1f, 0, FadeDuration);
                }
            }
        }
        else
        {
            if (fadeTimerId > 0)
            {
                StopMaskFade();
                MaskRendererAlpha = 1f;
            }
            OnMaskFadeOver();
        }
    }
    /// <summary>
    /// Used both as the timer callback and as the immediate path. Clearing the id lets the next
    /// hide start a new fade.
    /// </summary>
    private void OnMaskFadeOver()
    {
        fadeTimerId = 0;
        if (this.modalMask != null && this.modalMask.gameObject.activeSelf)
        {
            this.modalMask.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Cancels a pending fade-out, so its callback cannot deactivate a mask that has just been
    /// shown again.
    /// </summary>
    private void StopMaskFade()
    {
        if (fadeTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(fadeTimerId);
            fadeTimerId = 0;
        }
    }
    /// <summary>
    /// Scans the modal root from the last sibling down for the topmost active child other than the
    /// mask. If there is none, the mask hides. If that child implements IModalPanel, its
    /// BackKeyDown handles the click. A child without it leaves the click unanswered.
    /// </summary>
    private void OnMaskClick()
    {
        Transform modal = this.layerRoots[LayerType.LAYER_MODAL];
        IModalPanel model = null;
        Transform target = null;
        for (int i = modal.childCount; i > 0;)
        {
            --i;
            target = modal.GetChild(i);
            if (target == this.modalMask || !target.gameObject.activeSelf)
            {
                target = null;
                continue;
            }
            model = target.GetComponent<IModalPanel>();
            break;
        }

        if (target == null)
        {
            HideModalMask();
        }
        if (model != null)
        {
            model.BackKeyDown();
        }
    }

    #region 加载面板
    /// <summary>
    /// Opens a panel once its prefab and any preloads are in memory. If all of them are already
    /// loaded, it displays the panel right away. Otherwise it starts a proxied multi-load, and
    /// OnPreloadComplete displays the panel later.
    /// </summary>
    public void LoadPanel(PanelOpenOption option, string[] closePanels = null, LayerType layerType = LayerType.LAYER_BASE)
    {
        ResourceLoadOption loadOption = null;
        if (loadOptions.ContainsKey(option.PrefabName))
        {
            loadOption = loadOptions[option.PrefabName];
            // This is a reference comparison. A different PanelOpenOption instance for the same
            // prefab name replaces the stored one, and Loaded is reset only when the new option
            // has preloads.
            if (option != loadOption.OpenOption)
            {
                if (loadOption.Loaded && option.Preloads != null)
                {
                    loadOption.Loaded = false;
                }
                loadOption.OpenOption = option;
            }
        }
        else
        {
            loadOption = new ResourceLoadOption(option);
            loadOptions.Add(option.PrefabName, loadOption);
        }
        // The close list and layer are overwritten on every call, so the latest caller's values
        // apply when a deferred display runs.
        loadOption.ClosePanels = closePanels;
        loadOption.Layer = layerType;
        // Clears a cancel left by an earlier close, so the pending or new load may display the
        // panel again.
        if (loadOption.CancelOpen)
        {
            loadOption.CancelOpen = false;
        }
        bool flag = loadOption.Loaded;
        if (!flag)
        {
            // The prefab comes first, then the preloads: with two preloads the array is [prefab,
            // p1, p2]. The copy reads the record's OpenOption, which now is option, so its length
            // matches the one computed here.
            string[] prefabNames = new string[1 + (option.Preloads == null ? 0 : option.Preloads.Length)];
            prefabNames[0] = loadOption.PrefabName;
            if (prefabNames.Length > 1)
            {
                loadOption.Preloads.CopyTo(prefabNames, 1);
            }
            if (AreAssetsLoaded(prefabNames))
            {
                loadOption.Loaded = true;
                flag = true;
            }
            else
            {
                // The prefab name is the key that OnPreloadComplete receives back.
                MultiLoaderUtils.GetInstance().LoadWithProxy(prefabNames, loadOption.PrefabName, OnPreloadComplete, MultiLoaderProxyView.createLoaderProxyView());
            }
        }
        if (flag)
        {
            if (this.EffectEnabled && loadOption.OpenEffect != PanelEffectType.none)
            {
                PanelEffectUtil.Instance.DoPanelHandler_Open(loadOption, DisplayPanel);
            }
            else
            {
                DisplayPanel(loadOption);
            }
        }
    }

    /// <summary>
    /// Marks the record loaded whatever happens next. It then displays the panel, unless a close
    /// cancelled it or an instance already exists, which avoids a second instantiate.
    /// </summary>
    private void OnPreloadComplete(List<object> assets, string prefabName)
    {
        ResourceLoadOption loadOption = null;
        if (loadOptions.ContainsKey(prefabName))
        {
            loadOption = loadOptions[prefabName];
            loadOption.Loaded = true;
            Debug.Log("预加载资源加载完毕 " + prefabName);

            // Set by ClosePanelByName or HidePanel while the load was pending, and by OpenPanel,
            // which has already displayed the panel itself.
            if (loadOption.CancelOpen)
            {
                return;
            }
            if (loadOption.Instance != null)
            {
                return;
            }

            if (this.EffectEnabled && loadOption.OpenEffect != PanelEffectType.none)
            {
                PanelEffectUtil.Instance.DoPanelHandler_Open(loadOption, DisplayPanel);
            }
            else
            {
                DisplayPanel(loadOption);
            }
        }
    }
    #endregion
    /// <summary>
    /// 打开面板 外部不方便用到泛型的时候用这个方法
    /// </summary>
    public GameObject OpenPanel(PanelOpenOption option, string[] closePanels = null, LayerType layerType = LayerType.LAYER_BASE)
    {
        // Goes through Transform so that any instance yields its GameObject. Returns null when no
        // instance exists after the open.
        var transform = OpenPanel<Transform>(option, closePanels, layerType);
        if (transform != null)
        {
            return transform.gameObject;
        }
        return null;
    }

    /// <summary>
    /// 打开面板——UI资源加载方式2>>Resource
    /// </summary>
    /// <param name="layerType">显示层级</param>
    public T OpenPanel<T>(PanelOpenOption option, string[] closePanels = null, LayerType layerType = LayerType.LAYER_BASE)
    {
        // Loads the prefab ahead of DisplayPanel, which reads it from AssetLoaderUtils under the
        // same name.
        if (!AssetLoaderUtils.get().isLoaded(option.PrefabName))
        {
            //使用asset方式时需要手动加载
            AssetLoaderUtils.get().loadAssetAndDeleteUnused(option.PrefabName);
        }

        // Unlike LoadPanel, an existing record keeps its first close list, layer and option, so
        // closePanels and layerType apply only on the first open of a prefab name.
        ResourceLoadOption resourceLoadOption = null;
        if (loadOptions.ContainsKey(option.PrefabName))
        {
            resourceLoadOption = loadOptions[option.PrefabName];
        }
        else
        {
            resourceLoadOption = new ResourceLoadOption(option);
            resourceLoadOption.ClosePanels = closePanels;
            resourceLoadOption.Layer = layerType;
            loadOptions.Add(option.PrefabName, resourceLoadOption);
        }

        // The panel is displayed before any preloads are fetched, without waiting for them.
        if (this.EffectEnabled && resourceLoadOption.OpenEffect != PanelEffectType.none)
        {
            PanelEffectUtil.Instance.DoPanelHandler_Open(resourceLoadOption, DisplayPanel);
        }
        else
        {
            DisplayPanel(resourceLoadOption);
        }

        // Preloads are fetched after the display. CancelOpen stops OnPreloadComplete from
        // displaying the panel a second time, and that callback then marks the record loaded.
        if (option.Preloads != null && option.Preloads.Length != 0 && !resourceLoadOption.Loaded)
        {
            resourceLoadOption.CancelOpen = true;
            MultiLoaderUtils.GetInstance().Load(option.Preloads, option.PrefabName, OnPreloadComplete);
        }

        // If PanelEffectUtil has not yet called DisplayPanel, Instance is still null on a first
        // open, and the default of T is returned.
        if (resourceLoadOption.Instance)
        {
            return resourceLoadOption.Instance.GetComponent<T>();
        }

        return default(T);
    }

    /// <summary>
    /// 移动对象到不同的层级面板
    /// </summary>
    public void MoveToLayer(Transform panel, LayerType layerType)
    {
        // Reparents with local values kept. A move into the modal layer re-runs RefreshModalMask
        // so the mask lands under the new top panel; a move out of it does not refresh the mask.
        Transform target = layerRoots[layerType];
        if (panel.parent == target)
            return;
        panel.SetParent(target, false);
        if (layerType == LayerType.LAYER_MODAL)
        {
            RefreshModalMask();
        }
    }

    /// <summary>
    /// Kept by PanelEffectUtil as it moves between idle and playing an effect.
    /// </summary>
    public bool isPlayEffect { get; set; }

    /// <summary>
    /// A layer by name: the root of the LayerType of that name, else the object at that path.
    /// </summary>
    public GameObject GetLayer(string layerName)
    {
        LayerType layerType;
        // Enum.TryParse also accepts numeric strings, so "2" resolves to the layer whose value is
        // 2. An undefined value fails ContainsKey and falls back to a scene search.
        if (layerRoots != null && Enum.TryParse(layerName, out layerType) && layerRoots.ContainsKey(layerType))
        {
            return layerRoots[layerType].gameObject;
        }
        return GameObject.Find(layerName);
    }

    /// <summary>
    /// Hides the named layers once an effect has moved or scaled them out of view; with
    /// resetTransform they also go back to their origin at scale 1.
    /// </summary>
    public void RevokeLayers(string[] layerNames, bool resetTransform)
    {
        // A null list does nothing, and names that resolve to no object are skipped.
        if (layerNames == null)
        {
            return;
        }
        foreach (var layerName in layerNames)
        {
            var layer = GetLayer(layerName);
            if (layer == null)
            {
                continue;
            }
            if (resetTransform)
            {
                layer.transform.localPosition = Vector3.zero;
                layer.transform.localScale = Vector3.one;
            }
            layer.SetActive(false);
        }
    }

    /// <summary>
    /// An object anywhere in the scene by its path, such as the camera an effect zooms.
    /// </summary>
    public GameObject FindGameObject(string path)
    {
        return GameObject.Find(path);
    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    /// <param name="transform">面板实例</param>
    /// <param name="destroyGameObject">是否连资源节点一起销毁</param>
    public void ClosePanelInstance(Transform transform, bool destroyGameObject = true)
    {
        // The modal check comes before Destroy, because destruction waits until the end of the
        // frame. Deactivating the panel first lets RefreshModalMask skip it as an inactive child.
        bool flag = transform.parent == this.layerRoots[LayerType.LAYER_MODAL];
        if (destroyGameObject)
        {
            if (flag)
            {
                transform.gameObject.SetActive(false);
            }
            GameObject.Destroy(transform.gameObject);
        }
        else if (transform.gameObject.activeSelf)
        {
            transform.gameObject.SetActive(false);
        }
        if (flag)
        {
            RefreshModalMask();
        }
    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    public void ClosePanel(PanelOpenOption option, bool skipEffect = false)
    {
        ClosePanelByName(option.PrefabName, skipEffect);
    }

    /// <summary>
    /// 关闭面板——批量
    /// </summary>
    public void ClosePanels(string[] prefabNames, bool skipEffect = false)
    {
        // prefabNames must not be null; DisplayPanel checks for null before calling this.
        foreach (string item in prefabNames)
        {
            ClosePanelByName(item, skipEffect);
        }
    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    /// <param name="prefabName">资源路径</param>
    public void ClosePanelByName(string prefabName, bool skipEffect = false)
    {
        // Unknown names are ignored.
        ResourceLoadOption resourceLoadOption = null;
        loadOptions.TryGetValue(prefabName, out resourceLoadOption);
        if (resourceLoadOption == null)
        {
            return;
        }
        // A record with no instance has nothing to hide. CancelOpen makes a pending
        // OnPreloadComplete skip displaying it.
        if (resourceLoadOption.Instance == null)
        {
            resourceLoadOption.CancelOpen = true;
            return;
        }
        // skipEffect covers only this panel. Dependents closed from HidePanel always run their own
        // close effects.
        if (this.EffectEnabled && resourceLoadOption.CloseEffect != PanelEffectType.none && !skipEffect)
        {
            PanelEffectUtil.Instance.DoPanelHandler_Close(resourceLoadOption, HidePanel);
        }
        else
        {
            HidePanel(resourceLoadOption);
        }
    }

    /// <summary>
    /// 根据资源路径获取面板实例对象
    /// </summary>
    public GameObject GetPanel(string prefabName)
    {
        ResourceLoadOption resourceLoadOption = null;
        loadOptions.TryGetValue(prefabName, out resourceLoadOption);
        if (resourceLoadOption == null)
        {
            return null;
        }
        return resourceLoadOption.Instance;
    }
    /// <summary>
    /// 根据资源路径获取面板实例脚本
    /// </summary>
    public T GetPanelComponent<T>(string prefabName)
    {
        ResourceLoadOption resourceLoadOption = null;
        loadOptions.TryGetValue(prefabName, out resourceLoadOption);
        if ((resourceLoadOption == null) || (resourceLoadOption.Instance == null))
        {
            return default(T);
        }

        return resourceLoadOption.Instance.GetComponent<T>();
    }

    /// <summary>
    /// Uses activeSelf, so a panel under an inactive layer root still counts as showing.
    /// </summary>
    public bool IsPanelShowing(string prefabName)
    {
        ResourceLoadOption resourceLoadOption = null;
        loadOptions.TryGetValue(prefabName, out resourceLoadOption);
        if (resourceLoadOption == null)
        {
            return false;
        }
        return resourceLoadOption.Instance != null && resourceLoadOption.Instance.activeSelf;
    }

    /// <summary>
    /// 面板加载完毕之后进行初始化
    /// </summary>
    private void CreatePanel(ResourceLoadOption option)
    {
        // The asset must be a GameObject, or the cast throws. Instantiate with false keeps the
        // prefab's local values under the layer root.
        GameObject target = (GameObject)common.AssetLoaderUtils.get().loadAsset(option.PrefabName, null);
        Transform parent = layerRoots[option.Layer];
        option.Instance = GameObject.Instantiate(target, parent, false);
        // An ISubPanel's semaphores name the panels it depends on. Registering them here means
        // that hiding any of those panels later closes this one.
        if (option.Instance.GetComponent<ISubPanel>() is ISubPanel panel)
        {
            foreach (var item in panel.semaphores)
            {
                AddDependentPanel(item, option.PrefabName);
            }
        }
        // Captured once per instantiation and kept in the record for code that needs the panel's
        // starting local position.
        option.OriginalPosition = option.Instance.transform.localPosition;
    }

    /// <summary>
    /// A reused instance is reactivated and moved to the last sibling so it draws above the other
    /// panels on its layer. New instances skip this, because Instantiate already appends them last.
    /// </summary>
    private void ShowPanel(ResourceLoadOption option)
    {
        if (!option.Instance.activeSelf)
        {
            option.Instance.SetActive(true);
        }

        if (option.Instance.transform.GetSiblingIndex() != (option.Instance.transform.parent.childCount - 1))
        {
            option.Instance.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Common end point of LoadPanel, OpenPanel, OnPreloadComplete and the open-effect callback. It
    /// closes the option's close list first, then reuses or instantiates the panel, and refreshes
    /// the mask for the modal layer.
    /// </summary>
    private void DisplayPanel(ResourceLoadOption option)
    {
        if (option.ClosePanels != null)
        {
            ClosePanels(option.ClosePanels);
        }

        if (option.Instance != null)
        {
            ShowPanel(option);
        }
        else
        {
            CreatePanel(option);
        }
        if (option.Layer == LayerType.LAYER_MODAL)
        {
            RefreshModalMask();
        }
    }

    private void HidePanel(ResourceLoadOption option)
    {
        // Dependents are closed only while this panel is still active, so hiding an already hidden
        // panel leaves them alone. A dependent with an instance goes through ClosePanelByName; one
        // without an instance gets CancelOpen.
        if (option.Instance.activeSelf)
        {
            List<string> list = null;
            dependentPanels.TryGetValue(option.PrefabName, out list);
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    ResourceLoadOption resourceLoadOption = null;
                    loadOptions.TryGetValue(item, out resourceLoadOption);
                    if (resourceLoadOption != null)
                    {
                        if (resourceLoadOption.Instance != null)
                        {
                            ClosePanelByName(item);
                        }
                        else
                        {
                            resourceLoadOption.CancelOpen = true;
                        }
                    }
                }
            }
        }
        // Destroyed instances are cleared so the next open instantiates a fresh copy; otherwise
        // the instance is only deactivated, and ShowPanel reuses it.
        if (option.DestroyWhenClose)
        {
            // Modal instances are deactivated before Destroy because destruction waits until the
            // end of the frame. RefreshModalMask below must not treat them as the top modal panel.
            if (option.Layer == LayerType.LAYER_MODAL)
            {
                option.Instance.SetActive(false);
                GameObject.Destroy(option.Instance);
            }
            else
            {
                GameObject.Destroy(option.Instance);
            }
            option.Instance = null;
        }
        else if (option.Instance.activeSelf)
        {
            option.Instance.SetActive(false);
        }
        if (option.Layer == LayerType.LAYER_MODAL)
        {
            RefreshModalMask();
        }
    }

    /// <summary>
    /// Rebuilds the mask state from the modal root's children. With no active panel, the mask
    /// hides. Otherwise the mask is shown, recoloured and faded in, the top panel is placed last,
    /// and the mask goes directly below it.
    /// </summary>
    private void RefreshModalMask()
    {
        Transform modal = this.layerRoots[LayerType.LAYER_MODAL];
        IModalPanel model = null;
        Transform target = null;
        for (int i = modal.childCount; i > 0;)
        {
            --i;
            target = modal.GetChild(i);
            if (target == this.modalMask || !target.gameObject.activeSelf)
            {
                target = null;
                continue;
            }
            model = target.GetComponent<IModalPanel>();
            break;
        }

        if (target == null)
        {
            HideModalMask();
            return;
        }
        // An IModalPanel on the top panel supplies the mask colour through priority and its alpha
        // through topdownoffset. The stored values persist, so a later panel without IModalPanel
        // inherits the last ones.
        var colorFlag = false;
        if (model != null)
        {
            colorFlag = maskAlpha != model.topdownoffset || maskColor != model.priority;
        }

        if (colorFlag)
        {
            maskColor = model.priority;
            maskAlpha = model.topdownoffset;
        }

        // A fade-in runs when the mask is new, was inactive, or was mid fade-out. In the last case
        // StopMaskFade cancels the timer, so the mask is not deactivated when the timer ends.
        var fadeFlag = false;
        if (this.modalMask == null)
        {
            fadeFlag = true;
            CreateModalMask();
        }
        else
        {
            if (!this.modalMask.gameObject.activeSelf)
            {
                fadeFlag = true;
                this.modalMask.gameObject.SetActive(true);
            }
            else if (fadeTimerId > 0)
            {
                fadeFlag = true;
            }

            if (colorFlag)
            {
                this.modalMask.GetComponent<Image>().color = ToColor(maskColor, maskAlpha);
            }
        }

        if (EffectEnabled && fadeFlag)
        {
            StopMaskFade();
            FadeMask(0f, 1f, FadeDuration);
        }
        else if (fadeTimerId > 0)
        {
            StopMaskFade();
            MaskRendererAlpha = 1f;
        }

        // Example: children [panelA, mask, panelB] with only panelA active. panelA moves last,
        // giving [mask, panelB, panelA]. Then the mask goes to index 3 - 2 = 1, giving [panelB,
        // mask, panelA].
        if (target.GetSiblingIndex() != modal.childCount - 1)
        {
            target.SetAsLastSibling();
        }
        if (modalMask.GetSiblingIndex() != modal.childCount - 2)
        {
            modalMask.SetSiblingIndex(modal.childCount - 2);
        }
    }

    /// <summary>
    /// True only when every name is loaded; an empty array returns true.
    /// </summary>
    private bool AreAssetsLoaded(string[] prefabNames)
    {
        foreach (var item in prefabNames)
        {
            if (!common.AssetLoaderUtils.get().isLoaded(item))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Creates the list on first use and skips duplicates, so reopening a sub panel does not add
    /// its name twice.
    /// </summary>
    private void AddDependentPanel(string panelName, string dependentName)
    {
        List<string> list = null;
        if (dependentPanels.ContainsKey(panelName))
        {
            list = dependentPanels[panelName];
        }
        else
        {
            list = new List<string>();
            dependentPanels.Add(panelName, list);
        }
        if (list.Count > 0 && list.Contains(dependentName))
        {
            return;
        }
        list.Add(dependentName);
    }

    /// <summary>
    /// Blocks or restores raycasts on every layer except the tip layer, adding a CanvasGroup where
    /// one is missing. Setting the same value again does nothing, and layerRoots must already
    /// exist.
    /// </summary>
    public bool InputEnabled
    {
        get
        {
            return inputEnabled;
        }
        set
        {
            if (inputEnabled == value)
            {
                return;
            }

            inputEnabled = value;

            var layerTip = this.layerRoots[LayerType.LAYER_TIP];
            foreach (var item in this.layerRoots.Values)
            {
                if (item == layerTip)
                {
                    continue;
                }

                var cavGroup = item.GetComponent<CanvasGroup>();
                if (cavGroup == null)
                {
                    cavGroup = item.gameObject.AddComponent<CanvasGroup>();
                }
                cavGroup.blocksRaycasts = value;
            }
        }
    }
}
