/*
 * Keeps spawning twinkling stars inside this RectTransform: after half a second the coroutine
 * creates one star every Interval seconds, without end. Each star is a random prefab drawn from
 * GameObjectPool, placed at a random point within the bounds and handed to ShiningStar, which
 * recycles it.
 */
using Globe;
using System.Collections;
using UnityEngine;

public class StarGroup : MonoBehaviour
{
    public GameObject[] StarPrefabs;
    /// <summary>
    /// Public, so it can be set per object; the 0.1 second default gives about ten stars a second.
    /// </summary>
    public float Interval = .1f;

    void Start()
    {
        StartCoroutine(Job());
    }

    IEnumerator Job()
    {
        yield return new WaitForSeconds(.5f);
        while (true)
        {
            CreateStar();

            yield return new WaitForSeconds(Interval);
        }
    }

    void CreateStar()
    {
        int index = Random.Range(0, StarPrefabs.Length);
        GameObject starObj = StarPrefabs[index];
        GameObject dummyObj = GameObjectPool.instance.CreateInstance(starObj.name, starObj, transform);
        ShiningStar dummy = dummyObj.GetComponent<ShiningStar>();
        Rect rect = (transform as RectTransform).rect;
        Rect itemRect = (dummyObj.transform as RectTransform).rect;

        Vector3 pos = new Vector3();
        // Example: a 400-wide area and a 40-wide star give x from -180 to 180, keeping a
        // centre-pivoted star fully inside.
        pos.x = (rect.width - itemRect.width) / 2 * Random.Range(-1f, 1f);
        pos.y = (rect.height - itemRect.height) / 2 * Random.Range(-1f, 1f);

        dummyObj.transform.localPosition = pos;

        dummy.Create();
    }
}
