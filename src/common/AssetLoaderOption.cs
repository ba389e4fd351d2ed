namespace common
{
    /// <summary>
    /// What one AssetLoader loads: the url, what kind of data it is, whether the result is kept in
    /// AssetLoaderUtils' cache, and an optional progress display.
    /// </summary>
    public class AssetLoaderOption
    {
        /// <summary>
        /// The kind of data a www load turns its bytes into.
        /// </summary>
        public enum DataType
        {
            texture,
            audio,
            text,
        }

        /// <summary>
        /// Where an asset comes from: resource is an asset bundle file on disk, asset a path under
        /// Resources, www a download, wwwBundle a downloaded asset bundle.
        /// </summary>
        public enum LoaderType
        {
            resource,
            asset,
            www,
            wwwBundle,
        }

        public string url;
        public DataType dataType;
        public LoaderType loaderType;
        public bool ifCacheAsset;
        public IAssetLoaderProxy assetLoaderProxy;

        /// <summary>
        /// The data type follows the url's extension: images are textures, sounds audio, the rest
        /// text.
        /// </summary>
        public AssetLoaderOption(string url, bool ifCacheAsset) : this(url, getDataTypeByUrl(url), ifCacheAsset)
        {
        }

        public AssetLoaderOption(string url, DataType dataType, bool ifCacheAsset)
        {
            this.url = url;
            this.dataType = dataType;
            this.ifCacheAsset = ifCacheAsset;
            this.loaderType = getLoaderTypeByUrl(url);
        }

        /// <summary>
        /// http, https, ftp and file urls are downloads (a bundle when the file is one); other
        /// paths are bundle files on disk when they name one, else Resources paths.
        /// </summary>
        public static LoaderType getLoaderTypeByUrl(string url)
        {
            string lower = url == null ? string.Empty : url.ToLowerInvariant();
            bool bundle = lower.EndsWith(".assetbundle") || lower.EndsWith(".unity3d");
            if (lower.StartsWith("http://") || lower.StartsWith("https://") || lower.StartsWith("ftp://") || lower.StartsWith("file://"))
            {
                return bundle ? LoaderType.wwwBundle : LoaderType.www;
            }
            return bundle ? LoaderType.resource : LoaderType.asset;
        }

        static DataType getDataTypeByUrl(string url)
        {
            string lower = url == null ? string.Empty : url.ToLowerInvariant();
            int query = lower.IndexOf('?');
            if (query >= 0)
            {
                lower = lower.Substring(0, query);
            }
            if (lower.EndsWith(".png") || lower.EndsWith(".jpg") || lower.EndsWith(".jpeg"))
            {
                return DataType.texture;
            }
            if (lower.EndsWith(".ogg") || lower.EndsWith(".wav") || lower.EndsWith(".mp3"))
            {
                return DataType.audio;
            }
            return DataType.text;
        }
    }
}
