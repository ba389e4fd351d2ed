/*
 * Shows a video selector under SelectorRootCanvas, instantiating the prefab on the first call and
 * afterwards only toggling the same instance's active state.
 */
using UnityEngine;

public class AndroidCallSelector : MonoBehaviour
{
    public Canvas SelectorRootCanvas;
    public GameObject VideoSelectorPrefab;

    GameObject _selector;

    public void CloseSelector(string message)
    {
        if (_selector != null && _selector.activeSelf) _selector.SetActive(false);
    }

    public void CallSelector(string message)
    {
        if(_selector != null)
        {
            if (!_selector.activeSelf) _selector.SetActive(true);
        }
        else
        {
            _selector = Instantiate(VideoSelectorPrefab, SelectorRootCanvas.transform);
            // As first sibling it is drawn behind the canvas's other children.
            _selector.transform.SetAsFirstSibling();
        }
    }
}
