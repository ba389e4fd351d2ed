/*
 * Shows a score as centred sprite digits through SpriteSheet. When needMove is true, it removes
 * itself half a second later by scaling down to zero with an ease-in-back tween, then destroys its
 * GameObject when the tween completes. MoveScore and ScaleOut provide tweens that shift the view
 * and pop it in from zero scale.
 */
using System.Collections;
using component;
using UnityEngine;
public class ScoreSheet : MonoBehaviour
{
    private SpriteSheet sp;

    private void Awake()
    {
        sp = GetComponent<SpriteSheet>();
    }

    public void UpdateScoreView(int score, bool needMove = true)
    {
        sp.SetIntData(score, AlignType.CENTER, true);
        if (needMove)
        {
            StartCoroutine(HideAfterDelay());
        }
    }

    private IEnumerator HideAfterDelay()
    {
        // WaitForSeconds uses scaled time, so a time scale of zero keeps the score on screen.
        yield return new WaitForSeconds(0.5f);
        SetHide();
    }

    private void MoveScore(float dy, float time = 0.3f)
    {
        Vector3 to = transform.localPosition + new Vector3(0, dy, 0);
        Hashtable hash = iTween.Hash("position", to, "ignoretimescale", true, "time", time, "easetype", iTween.EaseType.easeInOutCubic);
        iTween.MoveTo(gameObject, hash);
    }

    private void ScaleOut(float time = 0.3f)
    {
        Hashtable scalehash = iTween.Hash("scale", Vector3.one, "time", time, "easetype", iTween.EaseType.easeInOutCubic);
        // Starts from zero so that the tween grows the score to full size.
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(gameObject, scalehash);

    }

    public void SetHide(float time = 0.3f)
    {
        Hashtable scalehash = iTween.Hash("scale", Vector3.zero, "time", time, "easetype", iTween.EaseType.easeInBack);
        scalehash.Add("oncompletetarget", new iTween.iTweenCallBack(OnHide));
        iTween.ScaleTo(gameObject, scalehash);
    }

    void OnHide(GameObject go, object arg)
    {
        if (this.gameObject == null)
        {
            return;
        }
        // Destroys the whole score object, not just this component.
        Destroy(this.gameObject);
    }
}
