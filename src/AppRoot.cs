using common;
using UnityEngine;

/// <summary>
/// The program's start: the scenes hold this behaviour, which makes the start-up calls and the
/// per-step ticks that the rest of the program waits on.
/// </summary>
public class AppRoot : MonoBehaviour
{
    void FixedUpdate()
    {
        TimerUtils.getInstance().etx();
    }
}
