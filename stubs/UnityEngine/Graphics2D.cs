// Stand-in for Unity's 2D graphics (Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, Texture2D, RenderTexture,
// Sprite, Material, Shader, Font, TextAsset, Graphics, GL): not Unity. Nothing is drawn: textures hold pixels (PNG/JPG
// through StbImageSharp/StbImageWriteSharp), the rest holds state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8,
        DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17,
        RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25, BGRA10101010_XR = 26,
        BGR101010_XR = 27, R16 = 28,
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }

    /// <summary>
    /// The project's sorting layers in render order (Unity's project settings: Default alone, with id 0, unless the host
    /// sets more). A layer's value is its place in that order; an unknown id answers 0.
    /// </summary>
    public struct SortingLayer
    {
        public SortingLayer(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
        public static SortingLayer[] layers { get; set; } = { new SortingLayer(0, "Default") };
        public static int GetLayerValueFromID(int id) { return Math.Max(0, Array.FindIndex(layers, l => l.id == id)); }
    }

    /// <summary>A root canvas (not world space) is sized to the screen divided by scaleFactor and centred on it, as Unity drives it.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
        public float referencePixelsPerUnit = 100f;
        public int targetDisplay;
        public Camera worldCamera;
        float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0 ? value : 1f; FitScreen(); }
        }
        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas { get { var c = this; foreach (var p in GetComponentsInParent<Canvas>()) c = p; return c; } }
        /// <summary>
        /// Always 0 in this stub, whereas Unity gives the canvas's place in the rendering order.
        /// </summary>
        public int renderOrder { get { return 0; } }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        internal void FitScreen()
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
            var s = m_ScaleFactor;
            var size = new Vector2(Screen.width / s, Screen.height / s);
            bool changed = rt.sizeDelta.x != size.x || rt.sizeDelta.y != size.y;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.localScale = new Vector3(s, s, s);
            rt.localRotation = Quaternion.identity;
            rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            if (changed) gameObject.SendMessage("OnRectTransformDimensionsChange", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }

        /// <summary>Walks the groups from go upwards as Unity combines them, stopping after one that ignores its parents.</summary>
        internal static bool All(GameObject go, Func<CanvasGroup, bool> test)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        Texture m_Texture;
        public bool cull;
        public int absoluteDepth { get { return -1; } }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        /// <summary>
        /// Does nothing in this stub, whereas Unity's Clear drops the renderer's cached geometry.
        /// </summary>
        public void Clear() { }
    }

    /// <summary>Without a camera (an overlay canvas) a screen point is the world point (x, y) on the rect's plane; with one, its ray meets that plane.</summary>
    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            var ray = ScreenPointToRay(cam, screenPoint);
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (distance < 0) return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local)) return false;
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint); }
        /// <summary>
        /// Returns the point unchanged in this stub, whereas Unity snaps it to the pixel grid when
        /// the canvas renders pixel perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public uint updateCount { get; private set; }
        public void IncrementUpdateCount() { updateCount++; }
    }

    /// <summary>Pixels as Color32, row 0 at the bottom as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and a single level is kept, so every mipLevel or miplevel argument
        /// in the overloads below reads or writes that one level; Unity addresses each mip level
        /// separately.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1) { }

        void Init(int w, int h, TextureFormat f)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative");
            m_Width = w; m_Height = h; format = f;
            m_Pixels = new Color32[w * h];
        }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is read-only; use Reinitialize"); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is read-only; use Reinitialize"); } }

        static Texture2D s_White;
        static Texture2D Filled(ref Texture2D cache, Color32 c)
        {
            if (cache == null) { cache = new Texture2D(4, 4); cache.SetPixels32(Enumerable.Repeat(c, 16).ToArray()); }
            return cache;
        }
        public static Texture2D whiteTexture { get { return Filled(ref s_White, new Color32(255, 255, 255, 255)); } }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
            return v < 0 ? 0 : v >= size ? size - 1 : v;
        }
        int Index(int x, int y) { return Wrap(y, m_Height) * m_Width + Wrap(x, m_Width); }
        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + ") or (" + y + " + " + h + " > " + m_Height + ")");
        }

        public Color GetPixel(int x, int y) { return m_Width == 0 || m_Height == 0 ? Color.clear : (Color)m_Pixels[Index(x, y)]; }
        public Color GetPixel(int x, int y, int mipLevel) { return GetPixel(x, y); }
        public Color[] GetPixels() { return m_Pixels.Select(c => (Color)c).ToArray(); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return GetPixels32Block(x, y, blockWidth, blockHeight).Select(c => (Color)c).ToArray(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }
        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }
        Color32[] GetPixels32Block(int x, int y, int w, int h)
        {
            CheckBlock(x, y, w, h);
            var result = new Color32[w * h];
            for (int row = 0; row < h; row++) Array.Copy(m_Pixels, (y + row) * m_Width + x, result, row * w, w);
            return result;
        }

        public void SetPixel(int x, int y, Color color) { if (m_Width > 0 && m_Height > 0) m_Pixels[Index(x, y)] = color; }
        public void SetPixel(int x, int y, Color color, int mipLevel) { SetPixel(x, y, color); }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { SetBlock(x, y, blockWidth, blockHeight, colors.Select(c => (Color32)c).ToArray()); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }
        public void SetPixels32(Color32[] colors) { SetBlock(0, 0, m_Width, m_Height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) { SetBlock(x, y, blockWidth, blockHeight, colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) { SetBlock(x, y, blockWidth, blockHeight, colors); }
        void SetBlock(int x, int y, int w, int h, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, w, h);
            if (colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
            for (int row = 0; row < h; row++) Array.Copy(colors, row * w, m_Pixels, (y + row) * m_Width + x, w);
        }

        public void Apply() { Apply(true, false); }
        /// <summary>
        /// In this stub Apply only raises updateCount: no mipmaps are built and
        /// makeNoLongerReadable is ignored, so the pixels stay readable. Unity rejects later reads
        /// of a texture made non-readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { IncrementUpdateCount(); }
        /// <summary>Nothing is rendered, so there is nothing to read back: the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        /// <summary>
        /// hasMipMap is ignored because only one level is ever stored, and the old pixels are
        /// dropped, so every pixel becomes (0,0,0,0).
        /// </summary>
        public bool Resize(int width, int height) { Init(width, height, format); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height, format); return true; }
        public bool Reinitialize(int width, int height) { return Resize(width, height); }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { return Resize(width, height, format, hasMipMap); }

        /// <summary>Decodes PNG/JPG/BMP/TGA/GIF bytes, taking the image's size; false (an 8x8 red texture) when they are no image.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// Through StbImageSharp this stub also decodes BMP, TGA and GIF bytes, which Unity's
        /// LoadImage does not read. markNonReadable is ignored.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { img = null; }
            if (img == null || img.Data == null)
            {
                Init(8, 8, TextureFormat.RGBA32);
                SetPixels32(Enumerable.Repeat(new Color32(255, 0, 0, 255), 64).ToArray());
                return false;
            }
            int w = img.Width, h = img.Height;
            bool alpha = img.SourceComp == StbImageSharp.ColorComponents.GreyAlpha || img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha;
            Init(w, h, alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24);
            var d = img.Data;
            for (int y = 0; y < h; y++)
                for (int x = 0, i = (h - 1 - y) * w * 4; x < w; x++, i += 4)
                    m_Pixels[y * w + x] = new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]);
            IncrementUpdateCount();
            return true;
        }

        byte[] RgbaTopDown()
        {
            var d = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0, i = (m_Height - 1 - y) * m_Width * 4; x < m_Width; x++, i += 4)
                {
                    var c = m_Pixels[y * m_Width + x];
                    d[i] = c.r; d[i + 1] = c.g; d[i + 2] = c.b; d[i + 3] = c.a;
                }
            return d;
        }
        byte[] Encode(Action<StbImageWriteSharp.ImageWriter, byte[], Stream> write)
        {
            if (m_Width == 0 || m_Height == 0) return null;
            using (var ms = new MemoryStream())
            {
                write(new StbImageWriteSharp.ImageWriter(), RgbaTopDown(), ms);
                return ms.ToArray();
            }
        }
        const StbImageWriteSharp.ColorComponents Rgba = StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
        public byte[] EncodeToPNG() { return Encode((w, d, s) => w.WritePng(d, m_Width, m_Height, Rgba, s)); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return Encode((w, d, s) => w.WriteJpg(d, m_Width, m_Height, Rgba, s, Mathf.Clamp(quality, 1, 100))); }
        public byte[] EncodeToTGA() { return Encode((w, d, s) => w.WriteTga(d, m_Width, m_Height, Rgba, s)); }

        internal override Object CloneShallow()
        {
            var copy = (Texture2D)base.CloneShallow();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.LoadImage(data, false); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
        public static byte[] EncodeToJPG(this Texture2D tex) { return tex.EncodeToJPG(); }
        public static byte[] EncodeToTGA(this Texture2D tex) { return tex.EncodeToTGA(); }
    }

    /// <summary>State only: nothing renders into it.</summary>
    public class RenderTexture : Texture
    {
        bool m_Created;
        public int depth;
        public RenderTextureFormat format = RenderTextureFormat.Default;
        public GraphicsFormat graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm;
        public int antiAliasing = 1;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format)
        {
            graphicsFormat = textureToCopy.graphicsFormat; antiAliasing = textureToCopy.antiAliasing;
        }

        /// <summary>
        /// Create only sets a flag in this stub and allocates nothing, whereas Unity creates the
        /// texture's render target.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public bool IsCreated() { return m_Created; }

        /// <summary>
        /// This stub makes a new texture on every call and keeps no pool, and ReleaseTemporary only
        /// marks the texture as released. Unity reuses released temporaries of matching size and
        /// format. readWrite is ignored.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing, name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format, int antiAliasing = 1)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing, name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (!ReferenceEquals(temp, null)) temp.Release(); }
    }

    /// <summary>pivot and border are in pixels, as Unity reports them; Create takes a normalised pivot.</summary>
    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public Bounds bounds
        {
            get
            {
                var r = rect;
                return new Bounds(new Vector3((r.width / 2 - pivot.x) / pixelsPerUnit, (r.height / 2 - pivot.y) / pixelsPerUnit, 0),
                    new Vector3(r.width / pixelsPerUnit, r.height / pixelsPerUnit, 0.2f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4), bool generateFallbackPhysicsShape = false)
        {
            if (texture == null) { Debug.LogError("Invalid texture used for Sprite.Create"); return null; }
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite: rect is outside the texture");
                return null;
            }
            return new Sprite
            {
                texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit <= 0 ? 100f : pixelsPerUnit, border = border,
            };
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        Shader() { }
        /// <summary>
        /// Fixed at 2000 in this stub, whereas Unity reports the queue that the shader declares.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        /// <summary>Every name is found: the shader is just that name.</summary>
        public static Shader Find(string name) { return name == null ? null : new Shader { name = name }; }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) { id = idNames.Count + 1; ids[name] = id; idNames.Add(name); }
                return id;
            }
        }
        internal static string NameOf(int id) { lock (ids) return id > 0 && id <= idNames.Count ? idNames[id - 1] : "#" + id; }
    }

    /// <summary>Properties are whatever was set; HasProperty answers for those and for _Color/_MainTex.</summary>
    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string name, T fallback) { return props.TryGetValue(name, out var v) && v is T t ? t : fallback; }
        public bool HasProperty(string name) { return props.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public bool HasProperty(int nameID) { return HasProperty(Shader.NameOf(nameID)); }
        public void SetFloat(string name, float value) { props[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID), value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID)); }
        public void SetInt(string name, int value) { props[name] = (float)value; }
        public void SetInt(int nameID, int value) { SetInt(Shader.NameOf(nameID), value); }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public int GetInt(int nameID) { return GetInt(Shader.NameOf(nameID)); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
        public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : default(Color)); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID)); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOf(nameID), value); }
        public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOf(nameID)); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOf(nameID)); }

        internal override Object CloneShallow()
        {
            var copy = (Material)base.CloneShallow();
            copy.props = new Dictionary<string, object>(props);
            return copy;
        }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material;
        public string[] fontNames = new string[0];
        public int fontSize { get; private set; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size, fontNames = new[] { fontname } }; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font(fontnames.FirstOrDefault() ?? "") { fontSize = size, fontNames = fontnames }; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }
        public TextAsset(ReadOnlySpan<byte> bytes) { m_Bytes = bytes.ToArray(); }
        public string text
        {
            get
            {
                if (m_Text == null)
                    using (var r = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) m_Text = r.ReadToEnd();
                return m_Text;
            }
        }
        public byte[] bytes { get { return m_Bytes != null ? (byte[])m_Bytes.Clone() : Encoding.UTF8.GetBytes(m_Text); } }
        public override string ToString() { return text; }
    }

    /// <summary>Nothing is drawn: blits and copies do nothing.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void Flush() { }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6, R8G8B8_UNorm = 7,
        R8G8B8A8_UNorm = 8, R8_SNorm = 9, R8G8_SNorm = 10, R8G8B8_SNorm = 11, R8G8B8A8_SNorm = 12, R8_UInt = 13, R8G8_UInt = 14,
        R8G8B8_UInt = 15, R8G8B8A8_UInt = 16, R16_UNorm = 25, R16G16B16A16_UNorm = 28, R16_SFloat = 45, R16G16B16A16_SFloat = 48,
        R32_SFloat = 49, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 58, B8G8R8A8_UNorm = 59, D16_UNorm = 90, D24_UNorm_S8_UInt = 92,
        D32_SFloat = 93,
    }
}
