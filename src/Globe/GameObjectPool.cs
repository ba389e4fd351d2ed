/*
 * Keeps reusable scene objects grouped under a string key and hands them out instead of making new
 * ones. A create call first looks in the key's list for an object that is switched off, turns it
 * back on and puts it under the given parent or the pool's own transform. Only when none is free
 * does it instantiate the prefab and add the copy to that list. Recycling switches an object off,
 * which frees it again. The static instance is set in Awake and cleared in OnDestroy, after every
 * pooled object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Globe
{
    public class GameObjectPool : MonoBehaviour
    {
        public static GameObjectPool instance;
        private void Awake()
        {
            instance = this;
        }

        Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

        /// <summary>
        /// 生成游戏对象
        /// </summary>
        public GameObject CreateInstanceWithPos(string resName, GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            // Objects are matched by resName alone; the prefab argument is used only when no free
            // object exists.
            GameObject item = NotActiveItem(resName);
            if (item != null)
            {
                item.transform.position = position;
                item.transform.rotation = rotation;
                // Set through transform.parent, so the reused object keeps the world pose just
                // assigned above rather than taking it relative to the new parent.
                item.transform.parent = parent ?? this.transform;
                item.SetActive(true);
            }
            else
            {
                item = GameObject.Instantiate(prefab, position, rotation, parent ?? this.transform);
                Add(resName, item);
            }

            return item;
        }
        /// <summary>
        /// 生成游戏对象
        /// </summary>
        public GameObject CreateInstance(string resName, GameObject prefab, Transform parent = null)
        {

            GameObject item = NotActiveItem(resName);

            if (item != null)
            {

                // Unlike a fresh copy from Instantiate, which is placed relative to the parent, a
                // reused object keeps the world position and rotation it had when it was recycled.
                item.transform.parent = parent ?? this.transform;
                item.SetActive(true);
            }
            else
            {
                item = GameObject.Instantiate(prefab, parent ?? this.transform);
                Add(resName, item);
            }

            return item;
        }

        void Add(string key, GameObject go)
        {

            if (!pool.ContainsKey(key))
            {
                pool.Add(key, new List<GameObject>());
            }
            pool[key].Add(go);
        }

        GameObject NotActiveItem(string resName)
        {
            if (pool.ContainsKey(resName))
            {
                // Returns the first inactive object. An object that was destroyed outside the pool
                // compares equal to null in Unity and reading activeSelf on it throws, so it is dropped first.
                pool[resName].RemoveAll(delegate (GameObject tempItem) { return tempItem == null; });
                return pool[resName].Find(delegate (GameObject tempItem)
                {
                    return !tempItem.activeSelf;
                });
            }
            return null;
        }

        public void removeGameObject(string resName)
        {
            if (!pool.ContainsKey(resName))
            {
                return;
            }

            foreach (GameObject go in pool[resName])
            {
                Destroy(go);
            }
            pool.Remove(resName);
        }

        public void removeAllGameObject()
        {
            // Keys are copied first because removeGameObject deletes entries from the dictionary,
            // which would break a loop over pool.Keys.
            var keys = new List<string>(pool.Keys);
            for (int i = 0; i < keys.Count; ++i)
            {
                removeGameObject(keys[i]);
            }
        }

        /// <summary>
        /// 回收游戏对象
        /// </summary>
        public void RecycleGameObject(GameObject gameObject)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 异步回收游戏对象
        /// </summary>
        public void RecycleGameObjectDelay(GameObject gameObject, float delay)
        {
            // The coroutine runs on the pool, so destroying or disabling the pool before the delay
            // ends cancels the recycle.
            StartCoroutine(RecycleObjectDelayCoroutine(gameObject, delay));
        }
        IEnumerator RecycleObjectDelayCoroutine(GameObject gameObject, float delay)
        {
            yield return new WaitForSeconds(delay);
            RecycleGameObject(gameObject);
        }

        private void OnDestroy()
        {
            removeAllGameObject();
            instance = null;
        }
    }
}
