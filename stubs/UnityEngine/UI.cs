// Stand-in for Unity's UI (UnityEngine.UI): not Unity. Widgets hold their values and raise their events; nothing is drawn.
// Layout is sizes only: ContentSizeFitter/AspectRatioFitter size their own rect each LateUpdate from approximate preferred
// sizes; layout groups report preferred sizes but do not move their children. A clone's UnityEvents start without listeners.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }
    public interface IMaskable { void RecalculateMasking(); }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0)); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0)); }
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) { return GetLayoutProperty(rect, property, defaultValue, out _); }
        /// <summary>Among the enabled layout elements on rect, the largest non-negative value of the highest priority, as Unity picks it.</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; source = e; }
                else if (prop > min) { min = prop; source = e; }
            }
            return min;
        }
    }

    // ---------------- graphics ----------------

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }); } }
        protected static Texture2D s_WhiteTexture { get { return Texture2D.whiteTexture; } }

        protected Material m_Material;
        protected Color m_Color = Color.white;
        bool m_RaycastTarget = true;
        Coroutine m_Fade;

        public virtual Color color { get { return m_Color; } set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture { get { return s_WhiteTexture; } }
        public int depth { get { return canvasRenderer.absoluteDepth; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>The nearest enabled Canvas at or above this object.</summary>
        public Canvas canvas { get { return GetComponentsInParent<Canvas>().FirstOrDefault(c => c.isActiveAndEnabled); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// The dirty methods do nothing in this stub, since nothing is rebuilt or drawn; in Unity
        /// they queue the graphic for a layout, mesh or material rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// The point comes back unchanged here; Unity snaps it to the pixel grid when the canvas is
        /// pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }

        /// <summary>Whether masks and canvas groups from here up let a ray through at the screen point.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    if (c is Mask m && !m.IsRaycastLocationValid(sp, eventCamera)) return false;
                    if (c is RectMask2D r && !r.IsRaycastLocationValid(sp, eventCamera)) return false;
                    if (c is CanvasGroup g && g.enabled && !ignoreParentGroups)
                    {
                        if (g.ignoreParentGroups) ignoreParentGroups = true;
                        if (!g.blocksRaycasts) return false;
                    }
                }
                if (stop) break;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        /// <summary>Tweens the CanvasRenderer colour over the loop's time (at once when inactive or duration is 0), as Unity's TweenRunner does.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cr = canvasRenderer;
            if (cr == null || (!useRGB && !useAlpha)) return;
            var start = cr.GetColor();
            if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; }
            if (start.Equals(targetColor)) return;
            Func<float, Color> mix = p =>
            {
                var c = Color.Lerp(start, targetColor, p);
                if (!useRGB) { c.r = start.r; c.g = start.g; c.b = start.b; }
                if (!useAlpha) c.a = start.a;
                return c;
            };
            if (!gameObject.activeInHierarchy) { cr.SetColor(mix(1f)); return; }
            m_Fade = StartCoroutine(Fade(cr, mix, duration, ignoreTimeScale));
        }
        IEnumerator Fade(CanvasRenderer cr, Func<float, Color> mix, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                cr.SetColor(mix(Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
            cr.SetColor(mix(1f));
            m_Fade = null;
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }
    }

    public abstract class MaskableGraphic : Graphic, IMaskable
    {
        public virtual void RecalculateMasking() { }
    }

    /// <summary>Preferred sizes are estimated: half the font size per narrow character, the full size per wide (CJK) one.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex RichTags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.Compiled);
        protected string m_Text = "";
        Font m_Font;
        int m_FontSize = 14;
        FontStyle m_FontStyle = FontStyle.Normal;
        bool m_RichText = true;
        HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        float m_LineSpacing = 1f;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; SetVerticesDirty(); }
                else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }
        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetAllDirty(); } }
        public float pixelsPerUnit { get { var c = canvas; return c == null ? 1f : c.scaleFactor; } }
        public override Texture mainTexture { get { return font != null && font.material != null && font.material.mainTexture != null ? font.material.mainTexture : base.mainTexture; } }

        string Visible() { return m_RichText ? RichTags.Replace(m_Text, "") : m_Text; }
        static float CharWidth(char c, int size) { return c >= 0x2E80 ? size : size * 0.5f; }
        float LineWidth(string line) { float w = 0; foreach (var ch in line) w += CharWidth(ch, m_FontSize); return w; }
        float LineHeight { get { return Mathf.Ceil(m_FontSize * 1.15f) * m_LineSpacing; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return string.IsNullOrEmpty(m_Text) ? 0 : Visible().Split('\n').Max(l => LineWidth(l)); } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(m_Text)) return 0;
                float wrapAt = m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0;
                int lines = 0;
                foreach (var line in Visible().Split('\n'))
                    lines += wrapAt > 0 ? Math.Max(1, Mathf.CeilToInt(LineWidth(line) / wrapAt)) : 1;
                return lines * LineHeight;
            }
        }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        Sprite m_Sprite, m_OverrideSprite;
        Type m_Type = Type.Simple;
        float m_PixelsPerUnitMultiplier = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value && ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return activeSprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                var c = canvas;
                return spritePpu / (c != null ? c.referencePixelsPerUnit : 100f);
            }
        }
        public override Texture mainTexture
        {
            get
            {
                var s = activeSprite;
                if (s != null) return s.texture;
                return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture;
            }
        }

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            float ppu = pixelsPerUnit;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
            SetAllDirty();
        }
        /// <summary>
        /// Always true here; Unity rejects points where the sprite's alpha is below
        /// alphaHitTestMinimumThreshold when that threshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        float Sized(int axis, bool preferred)
        {
            var s = activeSprite;
            if (s == null) return 0;
            if (m_Type == Type.Sliced || m_Type == Type.Tiled)
                return (axis == 0 ? s.border.x + s.border.z : s.border.y + s.border.w) / (pixelsPerUnit * m_PixelsPerUnitMultiplier);
            return preferred ? (axis == 0 ? s.rect.width : s.rect.height) / pixelsPerUnit : 0;
        }
        public virtual float minWidth { get { return Sized(0, false); } }
        public virtual float preferredWidth { get { return Sized(0, true); } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return Sized(1, false); } }
        public virtual float preferredHeight { get { return Sized(1, true); } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get { return m_Texture; } set { if (ReferenceEquals(m_Texture, value)) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture;
            }
        }
        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
            SetAllDirty();
        }
    }

    // ---------------- selectables ----------------

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = 0.1f,
                };
            }
        }
        public bool Equals(ColorBlock o)
        {
            return normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && selectedColor == o.selectedColor
                && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        }
        public override bool Equals(object obj) { return obj is ColorBlock o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(normalColor, highlightedColor, pressedColor, disabledColor, colorMultiplier, fadeDuration); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
        public bool Equals(Navigation o)
        {
            return mode == o.mode && selectOnUp == o.selectOnUp && selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight;
        }
        public override bool Equals(object obj) { return obj is Navigation o && Equals(o); }
        public override int GetHashCode() { return (int)mode; }
    }

    /// <summary>Keeps pointer/selection state; transitions (tint, sprite swap, animation) are not shown.</summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        Navigation m_Navigation = Navigation.defaultNavigation;
        Transition m_Transition = Transition.ColorTint;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        bool m_Interactable = true;
        Graphic m_TargetGraphic;
        bool isPointerInside, isPointerDown, hasSelection;

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.existing;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnDisable() { isPointerInside = isPointerDown = hasSelection = false; base.OnDisable(); }

        /// <summary>interactable, and no enabled CanvasGroup above says otherwise.</summary>
        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.All(gameObject, g => g.interactable); }
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                return isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }
        protected bool IsHighlighted() { return IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection; }
        protected bool IsPressed() { return IsActive() && IsInteractable() && isPointerDown; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Only Explicit navigation yields a neighbour in this stub, and the other modes give null;
        /// for Automatic, Horizontal and Vertical, Unity searches for the nearest selectable in
        /// that direction.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null; }
        public virtual Selectable FindSelectableOnRight() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null; }
        public virtual Selectable FindSelectableOnUp() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null; }
        public virtual Selectable FindSelectableOnDown() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null; }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); PlayEffect(true); } }
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }
        protected override void Start() { base.Start(); PlayEffect(true); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }
        void PlayEffect(bool instant) { if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true); }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        bool m_AllowSwitchOff;
        protected List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var active = ActiveToggles().ToList();
            if (active.Count > 1)
                foreach (var t in active.Skip(1)) t.isOn = false;
        }
        public bool AnyTogglesOn() { return m_Toggles.Find(t => t.isOn) != null; }
        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }

        internal override Object CloneShallow()
        {
            var copy = (ToggleGroup)base.CloneShallow();
            copy.m_Toggles = new List<Toggle>();
            return copy;
        }
    }

    /// <summary>Typing is setting text; focus comes from a click, select or ActivateInputField, and ends (raising onEndEdit) on deselect, submit or DeactivateInputField.</summary>
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        Text m_TextComponent;
        Graphic m_Placeholder;
        ContentType m_ContentType = ContentType.Standard;
        InputType m_InputType = InputType.Standard;
        CharacterValidation m_CharacterValidation = CharacterValidation.None;
        LineType m_LineType = LineType.SingleLine;
        int m_CharacterLimit;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        SubmitEvent m_OnSubmit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        OnValidateInput m_OnValidateInput;
        string m_Text = "";
        bool m_Focused;
        public char asteriskChar = '*';
        public bool shouldHideMobileInput, shouldActivateOnSelect = true;
        public int caretPosition, selectionAnchorPosition, selectionFocusPosition;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; EnforceContentType(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        public bool isFocused { get { return m_Focused; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }
        public string text { get { return m_Text; } set { SetText(value, true); } }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: case ContentType.Autocorrected: m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: case ContentType.Pin: m_CharacterValidation = CharacterValidation.Integer; m_LineType = LineType.SingleLine; break;
                case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; m_LineType = LineType.SingleLine; break;
                case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; m_LineType = LineType.SingleLine; break;
                case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; m_LineType = LineType.SingleLine; break;
                case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; m_LineType = LineType.SingleLine; break;
                case ContentType.Password: m_CharacterValidation = CharacterValidation.None; m_InputType = InputType.Password; m_LineType = LineType.SingleLine; break;
            }
            if (m_ContentType == ContentType.Pin) m_InputType = InputType.Password;
        }

        /// <summary>The character as it may be added at pos, or '\0' when validation refuses it.</summary>
        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    return char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-')) ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch) || (ch == '-' && pos == 0 && !text.Contains('-'))) return ch;
                    return (ch == '.' || ch == ',') && !text.Contains('.') && !text.Contains(',') ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
                default: return ch;
            }
        }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value) return;
            if (m_LineType == LineType.SingleLine) value = value.Replace("\0", "").Replace("\n", "").Replace("\t", "");
            if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var c in value)
                {
                    var v = m_OnValidateInput != null ? m_OnValidateInput(sb.ToString(), sb.Length, c) : Validate(sb.ToString(), sb.Length, c);
                    if (v != '\0') sb.Append(v);
                }
                value = sb.ToString();
            }
            m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = Math.Min(caretPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Shows the text (asterisks for passwords) in textComponent, and the placeholder only while the text is empty.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Text == null) m_Text = ""; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            MoveTextEnd(false);
        }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        public void MoveTextEnd(bool shift) { caretPosition = selectionFocusPosition = m_Text.Length; if (!shift) selectionAnchorPosition = caretPosition; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        /// <summary>Submitting a focused field ends the edit (as Enter does); otherwise it focuses the field.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) { ActivateInputField(); return; }
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }

    /// <summary>Holds options and value and shows the chosen option in captionText; no list is drawn when it is shown.</summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable]
        public class OptionDataList
        {
            public OptionDataList() { options = new List<OptionData>(); }
            public List<OptionData> options { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        RectTransform m_Template;
        Text m_CaptionText;
        Image m_CaptionImage;
        int m_Value;
        OptionDataList m_Options = new OptionDataList();
        DropdownEvent m_OnValueChanged = new DropdownEvent();
        bool m_Expanded;

        public RectTransform template { get { return m_Template; } set { m_Template = value; } }
        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get { return m_CaptionImage; } set { m_CaptionImage = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public bool IsExpanded { get { return m_Expanded; } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int value, bool sendCallback)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_CaptionImage != null) m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            if (m_Template != null) m_Template.gameObject.SetActive(false);
        }
        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { m_Expanded = false; base.OnDisable(); }

        public void RefreshShownValue()
        {
            var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data?.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { this.options.AddRange(options.Select(s => new OptionData(s))); RefreshShownValue(); }

        /// <summary>
        /// Only sets the expanded flag here; Unity builds the option list from the template and
        /// shows it.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) m_Expanded = true; }
        public void Hide() { m_Expanded = false; }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        internal override Object CloneShallow()
        {
            var copy = (Dropdown)base.CloneShallow();
            copy.m_Options = new OptionDataList { options = options.Select(o => new OptionData(o.text, o.image)).ToList() };
            return copy;
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        RectTransform m_HandleRect;
        Direction m_Direction = Direction.LeftToRight;
        float m_Value, m_Size = 0.2f;
        int m_NumberOfSteps;
        ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        /// <summary>0..1, snapped to numberOfSteps when there are more than one.</summary>
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set { Set(value, true); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value, true); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        /// <summary>
        /// includeRectLayouts is ignored here; Unity, when it is true, also flips the scrollbar's
        /// RectTransform layout to match the new direction.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) { m_Direction = direction; }

        void Set(float input, bool sendCallback)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
        /// <summary>
        /// Dragging does nothing in this stub; Unity moves the value with the pointer along the
        /// handle's track.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    /// <summary>Positions are worked out from the content's corners in the viewport's space; Elastic behaves as Clamped.</summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform m_Content, m_Viewport;
        bool m_Horizontal = true, m_Vertical = true, m_Inertia = true, m_Dragging, m_HasPrev;
        MovementType m_MovementType = MovementType.Elastic;
        float m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity, m_PrevPosition;
        Rect m_PrevContent, m_PrevView;
        /// <summary>
        /// The visibility and spacing settings are only stored here; Unity uses them to hide
        /// scrollbars and to resize the viewport.
        /// </summary>
        public ScrollbarVisibility horizontalScrollbarVisibility;
        public float horizontalScrollbarSpacing;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { Listen(m_HorizontalScrollbar, false, 0); m_HorizontalScrollbar = value; if (isActiveAndEnabled) Listen(value, true, 0); } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { Listen(m_VerticalScrollbar, false, 1); m_VerticalScrollbar = value; if (isActiveAndEnabled) Listen(value, true, 1); } }

        void SetHorizontalNormalizedPosition(float value) { SetNormalizedPosition(value, 0); }
        void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }
        void Listen(Scrollbar bar, bool on, int axis)
        {
            if (bar == null) return;
            UnityAction<float> call = axis == 0 ? SetHorizontalNormalizedPosition : SetVerticalNormalizedPosition;
            if (on) bar.onValueChanged.AddListener(call); else bar.onValueChanged.RemoveListener(call);
        }
        protected override void OnEnable() { base.OnEnable(); Listen(m_HorizontalScrollbar, true, 0); Listen(m_VerticalScrollbar, true, 1); }
        protected override void OnDisable()
        {
            Listen(m_HorizontalScrollbar, false, 0); Listen(m_VerticalScrollbar, false, 1);
            m_Dragging = false; m_Velocity = Vector2.zero; m_HasPrev = false;
            base.OnDisable();
        }

        /// <summary>The content's rect in the viewport's space, grown around its pivot to at least the viewport's size, as Unity's bounds are.</summary>
        Rect ContentBounds()
        {
            var view = viewRect;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                Vector2 p = view.InverseTransformPoint(c);
                min = Vector2.Min(min, p); max = Vector2.Max(max, p);
            }
            var viewSize = view.rect.size;
            var excess = viewSize - (max - min);
            if (excess.x > 0) { min.x -= excess.x * m_Content.pivot.x; max.x += excess.x * (1 - m_Content.pivot.x); }
            if (excess.y > 0) { min.y -= excess.y * m_Content.pivot.y; max.y += excess.y * (1 - m_Content.pivot.y); }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0;
            var view = viewRect.rect;
            var c = ContentBounds();
            float viewMin = view.min[axis], contentMin = c.min[axis], viewSize = view.size[axis], contentSize = c.size[axis];
            if (contentSize <= viewSize) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var view = viewRect.rect;
            var c = ContentBounds();
            float hidden = c.size[axis] - view.size[axis];
            float target = view.min[axis] - value * hidden;
            var lp = m_Content.localPosition;
            float np = lp[axis] + target - c.min[axis];
            if (Mathf.Abs(lp[axis] - np) > 0.01f)
            {
                lp[axis] = np;
                m_Content.localPosition = lp;
                m_Velocity[axis] = 0;
            }
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        /// <summary>How far the content must move to cover the viewport again (zero when Unrestricted).</summary>
        Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return offset;
            var view = viewRect.rect;
            var c = ContentBounds();
            Vector2 min = c.min + delta, max = c.max + delta;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
                float minOffset = view.min[axis] - min[axis], maxOffset = view.max[axis] - max[axis];
                if (minOffset < -0.001f) offset[axis] = minOffset;
                else if (maxOffset > 0.001f) offset[axis] = maxOffset;
            }
            return offset;
        }
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition) m_Content.anchoredPosition = position;
        }
        void MoveBy(Vector2 delta)
        {
            if (m_Content == null) return;
            var position = m_Content.anchoredPosition + delta;
            position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Dragging && m_Velocity != Vector2.zero && dt > 0)
            {
                if (m_Inertia)
                {
                    var before = m_Content.anchoredPosition;
                    MoveBy(m_Velocity * dt);
                    var moved = m_Content.anchoredPosition - before;
                    for (int axis = 0; axis < 2; axis++)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[axis]) < 1 || Mathf.Abs(moved[axis]) < 1e-4f) m_Velocity[axis] = 0;
                    }
                }
                else m_Velocity = Vector2.zero;
            }
            var pos = m_Content.anchoredPosition;
            var view = viewRect.rect;
            var content = ContentBounds();
            if (!m_HasPrev || pos != m_PrevPosition || view != m_PrevView || content != m_PrevContent)
            {
                UpdateScrollbars(view, content);
                m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = pos; m_PrevView = view; m_PrevContent = content; m_HasPrev = true;
            }
        }
        void UpdateScrollbars(Rect view, Rect content)
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = content.width > 0 ? Mathf.Clamp01(view.width / content.width) : 1;
                m_HorizontalScrollbar.value = horizontalNormalizedPosition;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = content.height > 0 ? Mathf.Clamp01(view.height / content.height) : 1;
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive()) m_Dragging = true; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var before = m_Content != null ? m_Content.anchoredPosition : Vector2.zero;
            MoveBy(eventData.delta);
            if (m_Content != null && Time.unscaledDeltaTime > 0) m_Velocity = (m_Content.anchoredPosition - before) / Time.unscaledDeltaTime;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            MoveBy(delta * m_ScrollSensitivity);
        }
    }

    // ---------------- layout ----------------

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>Active RectTransform children not marked ignoreLayout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    var rt = transform.GetChild(i) as RectTransform;
                    if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                    if (rt.GetComponents<ILayoutIgnorer>().Any(g => g.ignoreLayout && (!(g is Behaviour b) || b.isActiveAndEnabled))) continue;
                    list.Add(rt);
                }
                return list;
            }
        }
        /// <summary>The group's own size along axis from its children (preferred or min).</summary>
        protected abstract float Measure(int axis, bool preferred);

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return Measure(0, false); } }
        public virtual float preferredWidth { get { return Measure(0, true); } }
        public virtual float flexibleWidth { get { return 0; } }
        public virtual float minHeight { get { return Measure(1, false); } }
        public virtual float preferredHeight { get { return Measure(1, true); } }
        public virtual float flexibleHeight { get { return 0; } }
        public virtual int layoutPriority { get { return 0; } }
        /// <summary>
        /// Children are never positioned in this stub; in Unity the layout group places and sizes
        /// its children in these calls.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        internal override Object CloneShallow()
        {
            var copy = (LayoutGroup)base.CloneShallow();
            if (m_Padding != null) copy.m_Padding = new RectOffset(m_Padding.left, m_Padding.right, m_Padding.top, m_Padding.bottom);
            return copy;
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        protected Vector2 m_CellSize = new Vector2(100, 100);
        protected Vector2 m_Spacing = Vector2.zero;
        protected Constraint m_Constraint = Constraint.Flexible;
        protected int m_ConstraintCount = 2;
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        /// <summary>Unity's grid sizes: columns from the constraint (or √n when flexible), rows from the columns that fit the width.</summary>
        protected override float Measure(int axis, bool preferred)
        {
            int count = rectChildren.Count;
            if (axis == 0)
            {
                int columns = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount
                    : m_Constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f)
                    : preferred ? Mathf.CeilToInt(Mathf.Sqrt(count)) : 1;
                if (m_Constraint == Constraint.FixedRowCount && !preferred) columns = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
                return m_Padding.horizontal + (m_CellSize.x + m_Spacing.x) * columns - m_Spacing.x;
            }
            int rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                rows = Mathf.CeilToInt(count / (float)cellCountX);
            }
            return m_Padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        bool m_IgnoreLayout;
        float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        int m_LayoutPriority = 1;
        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
    }

    /// <summary>Each LateUpdate sizes its rect to the preferred (or min) size of the layout elements on it and, when the size changed, sends OnRectTransformDimensionsChange.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        protected FitMode m_HorizontalFit = FitMode.Unconstrained, m_VerticalFit = FitMode.Unconstrained;
        /// <summary>
        /// Only the horizontal fit has a public property in this stub; Unity also exposes
        /// verticalFit.
        /// </summary>
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { SetDirty(); }
        /// <summary>
        /// Does nothing in this stub, so a change takes effect only at the next LateUpdate or
        /// ForceRebuildLayoutImmediate; Unity marks the layout for rebuild.
        /// </summary>
        protected void SetDirty() { }

        bool FitAxis(int axis)
        {
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            var rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null) return false;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            var sd = rt.sizeDelta;
            if (Mathf.Abs(sd[axis] - size) < 0.001f) return false;
            sd[axis] = size;
            // Sets sizeDelta, which equals the rect's size only when the anchors on that axis
            // coincide; Unity sets the size through SetSizeWithCurrentAnchors, which allows for
            // stretched anchors.
            rt.sizeDelta = sd;
            return true;
        }
        public virtual void SetLayoutHorizontal() { if (FitAxis(0)) LayoutRebuilder.SizeChanged(this); }
        public virtual void SetLayoutVertical() { if (FitAxis(1)) LayoutRebuilder.SizeChanged(this); }
        internal void Fit() { bool h = FitAxis(0), v = FitAxis(1); if (h || v) LayoutRebuilder.SizeChanged(this); }
        void LateUpdate() { Fit(); }
    }

    /// <summary>Each LateUpdate sizes its rect to the aspect ratio (from its own width/height or the parent's rect).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        /// <summary>
        /// The mode has no setter in this stub and stays None, so Fit returns at once; Unity
        /// exposes it as aspectMode.
        /// </summary>
        AspectMode m_AspectMode = AspectMode.None;
        float m_AspectRatio = 1f;
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }

        internal void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_AspectRatio <= 0 || m_AspectMode == AspectMode.None) return;
            var size = rt.sizeDelta;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: size.y = rt.rect.width / m_AspectRatio; break;
                case AspectMode.HeightControlsWidth: size.x = rt.rect.height * m_AspectRatio; break;
                default:
                    var parentSize = rt.parent is RectTransform p ? p.rect.size : Vector2.zero;
                    // The parent's size goes straight into sizeDelta with the anchors untouched;
                    // Unity first stretches the anchors to the parent and then sets sizeDelta
                    // relative to the parent's size.
                    size = parentSize;
                    if ((parentSize.y * m_AspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent)) size.y = parentSize.x / m_AspectRatio;
                    else size.x = parentSize.y * m_AspectRatio;
                    break;
            }
            if (Mathf.Abs(size.x - rt.sizeDelta.x) < 0.001f && Mathf.Abs(size.y - rt.sizeDelta.y) < 0.001f) return;
            rt.sizeDelta = size;
            LayoutRebuilder.SizeChanged(this);
        }
        public virtual void SetLayoutHorizontal() { Fit(); }
        public virtual void SetLayoutVertical() { }
        void LateUpdate() { Fit(); }
    }

    /// <summary>ForceRebuildLayoutImmediate runs the fitters under the root at once, children first.</summary>
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Only ContentSizeFitter and AspectRatioFitter are run here; Unity's rebuild also has
        /// layout groups and other layout controllers set their children.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { if (layoutRoot != null) Run(layoutRoot.GetComponentsInChildren<UIBehaviour>(false)); }
        static void Run(UIBehaviour[] behaviours)
        {
            for (int i = behaviours.Length - 1; i >= 0; i--)
            {
                var b = behaviours[i];
                if (!b.isActiveAndEnabled) continue;
                if (b is ContentSizeFitter f) f.Fit();
                else if (b is AspectRatioFitter a) a.Fit();
            }
        }
        internal static void SizeChanged(Component c) { c.gameObject.SendMessage("OnRectTransformDimensionsChange", null, SendMessageOptions.DontRequireReceiver); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>
        /// The padding is left out of this test; Unity shrinks the hit area by it.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    /// <summary>Works out the root canvas's scale factor from Screen as Unity does, on enable and every Update.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        protected float m_ReferencePixelsPerUnit = 100f, m_ScaleFactor = 1f, m_MatchWidthOrHeight;
        protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        protected Unit m_PhysicalUnit = Unit.Points;
        protected float m_FallbackScreenDPI = 96, m_DefaultSpriteDPI = 96, m_DynamicPixelsPerUnit = 1;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = new Vector2(Mathf.Max(0.00001f, value.x), Mathf.Max(0.00001f, value.y)); }
        }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected override void OnDisable() { SetScaleFactor(1); SetReferencePixelsPerUnit(100); base.OnDisable(); }
        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            if (canvas.renderMode == RenderMode.WorldSpace) { HandleWorldCanvas(); return; }
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
        }
        protected virtual void HandleWorldCanvas() { SetScaleFactor(m_DynamicPixelsPerUnit); SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit); }
        protected virtual void HandleConstantPixelSize() { SetScaleFactor(m_ScaleFactor); SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit); }
        protected virtual void HandleScaleWithScreenSize()
        {
            var screen = new Vector2(Screen.width, Screen.height);
            float scale = 1;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    float logWidth = Mathf.Log(screen.x / m_ReferenceResolution.x, 2), logHeight = Mathf.Log(screen.y / m_ReferenceResolution.y, 2);
                    scale = Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
                    break;
                case ScreenMatchMode.Expand: scale = Mathf.Min(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y); break;
                case ScreenMatchMode.Shrink: scale = Mathf.Max(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y); break;
            }
            SetScaleFactor(scale);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }
        protected virtual void HandleConstantPhysicalSize()
        {
            float dpi = Screen.dpi == 0 ? m_FallbackScreenDPI : Screen.dpi;
            float target = m_PhysicalUnit == Unit.Centimeters ? 2.54f : m_PhysicalUnit == Unit.Millimeters ? 25.4f : m_PhysicalUnit == Unit.Inches ? 1 : m_PhysicalUnit == Unit.Points ? 72 : 6;
            SetScaleFactor(dpi / target);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * target / m_DefaultSpriteDPI);
        }
        protected void SetScaleFactor(float scaleFactor) { var c = GetComponent<Canvas>(); if (c != null) c.scaleFactor = scaleFactor; }
        protected void SetReferencePixelsPerUnit(float ppu) { var c = GetComponent<Canvas>(); if (c != null) c.referencePixelsPerUnit = ppu; }
    }

    /// <summary>Hits the raycast-target graphics of its canvas whose rect holds the point (overlay math), front-most first.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics = true;

        Canvas canvas { get { return GetComponent<Canvas>(); } }
        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }
        public override int sortOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority; } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            c.rootCanvas.FitScreen();
            var cam = eventCamera;
            var graphics = c.GetComponentsInChildren<Graphic>(false);
            var hits = new List<(Graphic g, int depth)>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvasRenderer.cull || g.canvas != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (ignoreReversedGraphics && Vector3.Dot(g.transform.rotation * Vector3.forward, Vector3.forward) <= 0) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                hits.Add((g, i));
            }
            // Hits are ordered by their place in the hierarchy search, not by the CanvasRenderer
            // depth that Unity sorts on. Distance and world position are also not traced from a
            // camera ray, as Unity does for camera canvases.
            foreach (var h in hits.OrderByDescending(h => h.depth))
            {
                var t = h.g.transform;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = h.g.gameObject, module = this, distance = 0, screenPosition = eventData.position,
                    worldPosition = new Vector3(eventData.position.x, eventData.position.y, t.position.z), worldNormal = -(t.rotation * Vector3.forward),
                    index = resultAppendList.Count, depth = h.depth, sortingLayer = c.sortingLayerID, sortingOrder = c.sortingOrder,
                });
            }
        }
    }
}
