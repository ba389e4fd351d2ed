/*
 * Shows and hides popup GameObjects loaded from asset paths, keeping one PopupLoader record per
 * path and object name. ShowPopup reactivates a record's existing instance. Otherwise it creates a
 * record and loads the asset, either at once through AssetLoaderUtils or through a callback. When
 * the asset arrives, CreatePopups instantiates it for every record on that path that still lacks
 * an instance, and moves each one into its layer. ClosePopup either hides an instance or destroys
 * it and forgets the record. IsPopupOpen reports the state, and by default it counts a load still
 * in progress as open.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class PopupUtils
    {

        public static PopupUtils GetInstance()
        {
            return instance ?? (instance = new PopupUtils());
        }

        /// <summary>
        /// Both path and name must be equal, so a null name matches only records created with a
        /// null name.
        /// </summary>
        private PopupLoader FindLoader(string paths, string names)
        {
            PopupUtils.PopupLoader result = null;
            foreach(PopupUtils.PopupLoader p in popupLoaders)
            {
                if(p.popupPath == paths && p.idoName == names)
                {
                    return p;
                }
            }
            return result;
        }

        public void ShowPopup(string paths,string names = null,LayerType type = LayerType.LAYER_BASE,IAssetLoaderProxy proxy = null)
        {
            
            PopupUtils.PopupLoader popupLoader = FindLoader(paths,names);
            if (popupLoader != null)
            {
                // A record with no instance is still waiting for its load, so a repeat call
                // returns and that pending load serves it.
                if (popupLoader.gameObject != null)
                {
                    if(popupLoader.gameObject.activeSelf == false)
                    {
                        popupLoader.gameObject.SetActive(true);
                    }
                }
                else
                {
                    return;
                }       
            }
            else
            {
                popupLoader = new PopupUtils.PopupLoader();
                popupLoader.popupPath = paths;
                popupLoader.idoName = names;
                popupLoader.hasProxy = proxy != null;
                popupLoader.layerType = type;
                popupLoaders.Add(popupLoader);
                // Without a proxy an already-loaded asset from loadAssetAndDeleteUnused is used at
                // once; with a proxy it always goes through loadAssetByUrl so the proxy sees the
                // load.
                if(!popupLoader.hasProxy)
                {
                    var asset = AssetLoaderUtils.get().loadAssetAndDeleteUnused(paths);
                    if (asset != null)
                    {
                        CreatePopups(paths, asset);
                        return;
                    }
                }     
                // Each new path and name pair starts its own load. Records sharing a path are all
                // filled by whichever load finishes first, because CreatePopups matches on the
                // path alone.
                AssetLoaderUtils.get().loadAssetByUrl(paths, OnLoadAssetFinish, null, OnLoadAssetError, proxy);
            }
        }

        /// <summary>
        /// A failed path drops every entry sharing that path, whatever its name, so a later ShowPopup can
        /// try again.
        /// </summary>
        private void OnLoadAssetError(AssetLoaderOption option, string str)
        {
            // The scan restarts after each removal, since removing from the list inside the
            // foreach would break the enumeration.
            while(true)
            {
                PopupUtils.PopupLoader po = null;
                foreach(PopupUtils.PopupLoader p in popupLoaders)
                {
                    if(p.popupPath == option.url)
                    {
                        po = p;
                        break;
                    }
                }
                if(po == null)
                {
                    break;
                }
                popupLoaders.Remove(po);     
            }
            Debug.Log(str);
        }

        private void OnLoadAssetFinish(AssetLoaderOption option,object target)
        {
            CreatePopups(option.url,target);
        }

        private void CreatePopups(string oldpaths, object asset)
        {
            int index = 0;
            while(true)
            {
                PopupUtils.PopupLoader loader = null;
                for(var i = index; i < popupLoaders.Count; ++i)
                {
                    var temp = popupLoaders[i];
                    if(temp.popupPath == oldpaths && temp.gameObject == null)
                    {
                        loader = temp;
                        // The scan resumes from the matched index. If go is null the entry is
                        // dropped below, as on a load error, so it cannot match again.
                        index = i;
                        break;
                    }
                }
                if(loader == null)
                {
                    break;
                }
                object go = null;
                // An AssetBundle gives its main asset when the name is null, or the named
                // GameObject otherwise; any other asset is used as it is.
                if (asset is AssetBundle)
                {
                    var assetBundle = asset as AssetBundle;
                    if (loader.idoName == null)
                    {
                        go = assetBundle.mainAsset;
                    }
                    else
                    {
                        go = assetBundle.LoadAsset<GameObject>(loader.idoName);
                    }
                }
                else
                {
                    go = asset;
                }
                if (go != null)
                {
                    // The instance is created at the origin with no rotation, then LayerManager
                    // moves it to the layer recorded at ShowPopup.
                    var popupObject = GameObject.Instantiate(go as GameObject,Vector3.zero,Quaternion.identity);
                    loader.gameObject = popupObject;
                    LayerManager.GetInstance().MoveToLayer(popupObject.transform, loader.layerType);
                }
                else
                {
                    popupLoaders.Remove(loader);
                }
            }
        }

        public void ClosePopup(string paths,string names = null,bool destory = false)
        {
            PopupUtils.PopupLoader popupLoader = FindLoader(paths, names);
            if (popupLoader != null)
            {
                // Destroying forgets the record, so the next ShowPopup loads and instantiates
                // again. Hiding keeps the instance for reuse.
                if(destory)
                {
                    popupLoaders.Remove(popupLoader);
                    if (popupLoader.gameObject != null)
                    {
                        GameObject.Destroy(popupLoader.gameObject);
                    }   
                }
                else
                {
                    if(popupLoader.gameObject != null && popupLoader.gameObject.activeSelf)
                    {
                        popupLoader.gameObject.SetActive(false);
                    }       
                }
                
            }
        }

        /// <summary>
        /// 判断弹出界面是否开启
        /// </summary>
        /// <param name="paths">资源路径</param>
        /// <param name="names">可选参数，需要加载物体名字</param>
        /// <param name="loadIfNull">本地资源没有加载完成，默认开启，尽可能降低操作卡顿</param>
        /// <returns></returns>
        public bool IsPopupOpen(string paths, string names = null,bool loadIfNull = true)
        {
            PopupUtils.PopupLoader popupLoader = FindLoader(paths, names);
            if (popupLoader != null)
            {
                if(popupLoader.gameObject == null)
                {
                    // No instance yet means the load is still pending; this reports it as open
                    // when loadIfNull is true and as closed otherwise.
                    if (loadIfNull)
                    {
                        return true;
                    }
                    return false;
                }
                return popupLoader.gameObject != null && popupLoader.gameObject.activeSelf;
            }
            return false;
        }

        /// <summary>
        /// The instance is created eagerly, so the null check in GetInstance never makes a second
        /// one.
        /// </summary>
        private static PopupUtils instance = new PopupUtils();

        private List<PopupUtils.PopupLoader> popupLoaders = new List<PopupUtils.PopupLoader>();

        private class PopupLoader
        {
            public string popupPath;
            public string idoName;
            /// <summary>
            /// Records whether ShowPopup received a proxy; it only decides whether the immediate
            /// load through loadAssetAndDeleteUnused is tried.
            /// </summary>
            public bool hasProxy;
            public LayerType layerType;
            public GameObject gameObject;
        }
    }
}
