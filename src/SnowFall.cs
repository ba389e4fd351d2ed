/*
 * Spawns falling snowflakes from GameObjectPool into a near or far container and moves them every
 * frame. After a five-second wait the coroutine fades in the mask and loops. Each pass drops
 * inactive flakes from the list, spawns one flake, picks the next wait from a schedule that
 * repeats every 60 seconds, then waits. Update calls Fall on each active, unfinished flake.
 * SnowItem returns itself to the pool once it reaches its end point.
 */
using Globe;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SnowFall : MonoBehaviour
{
    public GameObject SnowPrefab;
    public Sprite[] SnowSprites;
    public Transform SnowContainer;
    public Transform FarContainer;
    
    /// <summary>
    /// Schedule boundaries in seconds, paired by index with SpawnIntervals and SpawnAmounts; the
    /// last entry is the cycle length.
    /// </summary>
    readonly List<int> Times = new List<int>() {20, 40, 60 };
    readonly float[] SpawnIntervals = new float[] { 1f, 1f, 1f };
    readonly int[] SpawnAmounts = new int[] { 10, 10, 10 };

    List<SnowItem> items;

    float cycleStartTime;
    public Image Mask;
    float interval;
    int amount;
    readonly float itemInterval = 1f;

    int margin = 150;

    protected void Start()
    {
        items = new List<SnowItem>();
        cycleStartTime = Time.time;

        interval = SpawnIntervals[0];
        amount = SpawnAmounts[0];

        // Zero duration hides the mask at once, so it can fade in when the snow starts.
        Mask.CrossFadeAlpha(0f, 0f, true);
        StartCoroutine(StartFallingSnow());
    }

    IEnumerator StartFallingSnow()
    {
        yield return new WaitForSeconds(5f);

        Mask.CrossFadeAlpha(1f, .5f, true);
        while (true)
        {
            CheckItems();
            CreateSnowItems();

            AdjustInterval();

            yield return new WaitForSeconds(interval);
        }
    }

    void AdjustInterval()
    {
        // Example: 25 seconds into a cycle exceeds 20 but not 40, so index 1 is chosen; at 60 or
        // more the cycle restarts and index 0 applies.
        float span = Time.time - cycleStartTime;

        int count = Times.Count;
        if (span >= Times[count - 1])
        {
            span = 0;
            cycleStartTime = Time.time;
        }

        for (int i = 0; i < count; i++)
        {
            if (span <= Times[i])
            {
                amount = SpawnAmounts[i];
                interval = SpawnIntervals[i];
                break;
            }
        }
    }

    void CheckItems()
    {
        // The loop's own amount shadows the field; decrementing it together with i keeps the bound
        // correct after each RemoveAt.
        for(int i=0, amount = items.Count; i< amount; i++)
        {
            if (!items[i].gameObject.activeSelf)
            {
                items.RemoveAt(i);
                i--;
                amount--;
            }
        }
    }
    void CreateSnowItems()
    {
        Vector3 position, endPosition;
        Transform parent = SnowContainer;
        float scale = 1f;
        // About one flake in four goes to FarContainer at three-quarter scale.
        if (Random.value > 0.75f)
        {
            parent = FarContainer;
            scale = 0.75f;
        }

        int index = Random.Range(0, SnowSprites.Length);
        GameObject spObj = SnowPrefab;
        // Pooled under the prefab's name, so flakes recycled by SnowItem are reused here.
        SnowItem item = GameObjectPool.instance.CreateInstance(spObj.name, spObj, parent).GetComponent<SnowItem>();
        Rect rect = (transform as RectTransform).rect;
        Rect itemRect = (item.transform as RectTransform).rect;

        position = new Vector3();
        endPosition = new Vector3();

        // Example: in a 1000-wide area with a 50-wide flake, x ranges from -525 to 525, so flakes
        // can start partly past either side.
        position.x = (rect.width + itemRect.width) / 2 * Random.Range(-1f, 1f);
        // Starts a full flake height above the top edge and ends at the mirrored y below the
        // bottom, falling straight down.
        position.y = rect.height / 2 + itemRect.height;

        endPosition.x = position.x;
        endPosition.y = -position.y;

        item.name = spObj.name;
        item.transform.localPosition = position;
        item.transform.localScale = Vector3.one * scale;

        // As last sibling the new flake draws over the earlier ones in its container.
        item.transform.SetAsLastSibling();

        items.Add(item);

        item.Init(SnowSprites[index], endPosition, scale, itemInterval);
    }

    Vector3 GenerateBornPoint()
    {
        Rect rect = (transform as RectTransform).rect;
        Vector3 start = new Vector3(-rect.width / 2 - margin, rect.height / 2 + margin);
        Vector3 end = new Vector3(rect.width / 2 + margin, -rect.height / 2 - margin);


        float rt = Random.value;
        Vector3 point = new Vector3();
        if (rt < .25f)
        {
            point.x = Random.Range(start.x, end.x);
            point.y = start.y;
        }
        else if (rt < .5f)
        {
            point.x = Random.Range(start.x, end.x);
            point.y = end.y;
        }
        else if (rt < .75f)
        {
            point.x = start.x;
            point.y = Random.Range(end.y, start.y);
        }
        else
        {
            point.x = end.x;
            point.y = Random.Range(end.y, start.y);
        }
        return point;
    }

    void Update()
    {
        if (items.Count > 0)
        {
            // Inactive flakes are skipped here but removed from the list only by CheckItems on
            // spawn ticks.
            for (int i = 0, amount = items.Count; i < amount; i++)
            {
                SnowItem node = items[i];
                if (!node.gameObject.activeSelf) continue;
                if (node.IsDone) continue;

                node.Fall();
            }
        }
    }
}
