/*
 * Scrolls a row of cloud images sideways continuously, recycling them as they leave the view.
 * Start clones InitCloud to the right until the chain spans the parent's width. Update moves every
 * cloud by MoveDelta each frame, then wraps the cloud that left the view to the other end of the
 * row with a new random sprite and height. cloudTransforms is kept in left-to-right order, so its
 * first and last entries are the row's ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HorizontalMoveCloud : MonoBehaviour
{
    public float MoveDelta = 2f;

    public Sprite[] CloudSprites;

    public Transform InitCloud;

    List<Transform> cloudTransforms = new List<Transform>();
    Vector3 moveDelta;

    Rect parentRect;
    Rect cloudRect;
    void Start()
    {
        var lastCloudTransform = InitCloud;
        var tmp = lastCloudTransform;

        var lastCloudRect = (lastCloudTransform as RectTransform).rect;
        parentRect = (transform as RectTransform).rect;

        moveDelta = new Vector3(MoveDelta, 0, 0);

        cloudRect = lastCloudRect;
        cloudRect.x = lastCloudTransform.localPosition.x;
        cloudRect.y = lastCloudTransform.localPosition.y;


        cloudTransforms.Add(InitCloud);

        while (true)
        {
            // Cloning stops once the newest clone lies at least one parent width from InitCloud,
            // because lastCloudTransform stays InitCloud throughout.
            if (Mathf.Abs(tmp.localPosition.x - lastCloudTransform.localPosition.x) >= parentRect.width) { break; }

            var go = Instantiate(InitCloud, transform);
            // Each clone sits one previous-cloud width to the right, at a height from -250 to 250
            // in steps of 50.
            go.localPosition = tmp.localPosition + new Vector3(lastCloudRect.width, Random.Range(-5, 6) * 50, 0);

            var sid = Random.Range(0, CloudSprites.Length);
            var image = go.GetComponent<Image>();
            image.sprite = null;
            image.sprite = CloudSprites[sid];
            image.SetNativeSize();

            cloudTransforms.Add(go);

            tmp = go;
            lastCloudRect = (tmp as RectTransform).rect;
        }
    }

    float randomGap()
    {
        // Gives a gap of 0 to 290 in steps of 10, because the integer Range excludes 30.
        return Random.Range(0, 30) * 10;
    }

    void Update()
    {
        for (int i = 0; i < cloudTransforms.Count; i++)
        {
            cloudTransforms[i].localPosition += moveDelta;
        }

        // A MoveDelta of zero takes the leftward branch.
        if (MoveDelta > 0)
        {
            var lastIndex = cloudTransforms.Count - 1;
            var lastRt = cloudTransforms[lastIndex] as RectTransform;
            // When moving right, the last cloud is moved in front of the first once it passes the
            // right edge, which keeps the list ordered.
            if (lastRt.localPosition.x > (parentRect.width + lastRt.rect.width) / 2)
            {
                var firstTransform = cloudTransforms[0];

                cloudTransforms.RemoveAt(lastIndex);
                cloudTransforms.Insert(0, lastRt);

                // The sprite is replaced before the width is read below, so the spacing uses the
                // new cloud's size.
                replaceCloud(lastRt);

                var p = firstTransform.localPosition;
                p.x -= lastRt.rect.width + randomGap(); ;
                p.y = Random.Range(-5, 6) * 50;
                lastRt.localPosition = p;
            }
        }
        else
        {
            var firstRt = cloudTransforms[0] as RectTransform;
            // When moving left, the first cloud is moved behind the last once it is fully past the
            // left edge.
            if (firstRt.localPosition.x < -(parentRect.width / 2 + firstRt.rect.width))
            {
                var lastTransform = cloudTransforms[cloudTransforms.Count - 1];

                cloudTransforms.RemoveAt(0);
                cloudTransforms.Add(firstRt);

                replaceCloud(firstRt);

                var p = lastTransform.localPosition;
                p.x += firstRt.rect.width + randomGap(); ;
                p.y = Random.Range(-5, 6) * 50;
                firstRt.localPosition = p;
            }
        }
    }
    private void replaceCloud(Transform go)
    {
        var sid = Random.Range(0, CloudSprites.Length);
        var image = go.GetComponent<Image>();
        image.sprite = null;
        image.sprite = CloudSprites[sid];
        image.SetNativeSize();
    }
}
