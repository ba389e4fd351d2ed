/*
 * Each time this component is enabled, it shows or hides the listed objects according to whether
 * the selected game is a cloud game, using id 0 when no game is selected.
 */
using lo;
using UnityEngine;

public class CloudGameOnly : MonoBehaviour
{
    public GameObject[] gameObjects;

    void Start()
    {
    }

    private void OnEnable()
    {
        GameSetting gameSetting = CommonModel.Instance.gameSetting;
        bool cloudGameRunning = CommonModel.Instance.IsCloudGame(gameSetting != null ? gameSetting.id : 0);
        if (gameObjects.Length > 0)
        {
            foreach (GameObject item in gameObjects)
            {
                item.SetActive(cloudGameRunning);
            }
        }
    }
}
