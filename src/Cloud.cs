/*
 * Scrolls two parent-width cloud strips left to make a looping sky. Cloud2 is kept one width to
 * the right of Cloud1, and once Cloud1 has moved more than a width left the references swap.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
    const float speed = 0.01f;

    public RectTransform Cloud1;
    public RectTransform Cloud2;

    /// <summary>
    /// Read once in Start, so later resizing of the parent does not resize the strips.
    /// </summary>
    float width;

    void Start()
    {
        width = (transform.parent as RectTransform).rect.width;

        Cloud1.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        Cloud2.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    protected void Update()
    {
        // Moves 0.01 units per frame, so scroll speed depends on frame rate.
        Cloud1.Translate(-speed, 0, 0);
        Cloud2.localPosition = Cloud1.localPosition + new Vector3(width, 0, 0);

        // Example: with width 800, once Cloud1 passes x -800 the other strip sits near 0. After
        // the swap, the next frame places the old Cloud1 at about +800.
        if (Cloud1.localPosition.x < -width)
        {
            RectTransform temp = Cloud1;
            Cloud1 = Cloud2;
            Cloud2 = temp;
        }
    }
}
