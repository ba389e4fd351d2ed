/*
 * Exits the app after a random 1800 to 3599 seconds, showing one toast at the start and another 3
 * s before the exit. Disabling or destroying the object exits at once.
 */
using System.Collections;
using UnityEngine;
using Globe;

public class TestRuntime : MonoBehaviour
{
    bool triggered;
    // Kept from Awake, so a scene loaded before Start does not destroy the timer (and exit).
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        var time = Random.Range(1800, 3600);
        StartCoroutine(TimeoutThread(time));
    }
    IEnumerator TimeoutThread(float time)
    {
        AndroidInterface.ShowToast(aa.a.be());
        yield return new WaitForSeconds(time);
        AndroidInterface.ShowToast(aa.a.bf());
        yield return new WaitForSeconds(3);


        // This is set before Exit so that a following OnDisable or OnDestroy does not call Exit
        // again.
        triggered = true;
        AndroidInterface.Exit();
    }

    private void OnDisable()
    {
        if (triggered) return;
        triggered = true;
        AndroidInterface.Exit();
    }

    private void OnDestroy()
    {
        if (triggered) return;
        triggered = true;
        AndroidInterface.Exit();
    }
}
