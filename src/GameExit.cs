using UnityEngine;

/// <summary>
/// Quits only on a double Escape press, so a single stray press never closes the game.
/// </summary>
public class GameExit : MonoBehaviour
{
    // 上次点击的时间戳
    private float lastClickTime = 0f;
    private bool isBlocked = false;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A press counts as the second one only if an earlier press was recorded and came less
            // than 0.5 s before; a later press just starts a new window.
            if (lastClickTime > 0f && Time.time - lastClickTime < 0.5f)
            {
                // 短时间内第二次ESC，直接退出
                ProcessGuard.CloseOtherGuardProcess();
                Application.Quit();
            }
            else
            {
                // 第一次按ESC，记录时间
                lastClickTime = Time.time;
                return;
            }
        }
    }
}
