/*
 * Shows a game-over panel: the panel and its first child fade in, and the child pulses between
 * scale 1 and 1.1 every half second. After 3 seconds the inherited doAlpha is called, and one
 * second later the object is destroyed, which also stops the endless pulse coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CommonGameOver : ModelMessageCarer
{
    void Start()
    {
        StartCoroutine(CrossSmooth_WaitToDestroy());
        StartCoroutine(CrossSmooth_SizeToBig());
    }
    IEnumerator CrossSmooth_SizeToBig()
    {
        var image = transform.GetChild(0).GetComponent<Image>();
        // A zero-length fade to 0 makes the image transparent at once, so the fade-in that follows
        // starts from nothing.
        image.CrossFadeAlpha(0, 0, true);
        image.CrossFadeAlpha(1, 0.5f, true);

        var Duration = 0.5f;
        while (true)
        {
            image.transform.DOScale(1f, Duration);
            yield return new WaitForSeconds(Duration);

            image.transform.DOScale(1.1f, Duration);
            yield return new WaitForSeconds(Duration);
        }
    }
    IEnumerator CrossSmooth_WaitToDestroy()
    {
        var image = GetComponent<Image>();
        image.CrossFadeAlpha(0, 0, true);
        image.CrossFadeAlpha(1, 0.5f, true);

        yield return new WaitForSeconds(3f);
        doAlpha(0f, 0.5f);

        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
