/*
 * Provides a cooldown: StartCD stamps the time, and isCDing stays true for CD seconds after it,
 * while ClearCD or never starting makes it false.
 */
using UnityEngine;

public class MonoBehaviourWithCD : MonoBehaviour
{
    public float CD = 0.5f;

    float clickTime =  0.0f;

    public void StartCD() { clickTime = Time.time; }
    public void ClearCD() { clickTime = 0.0f; }
    public bool isCDing
    {
        get {
            if (clickTime == 0) { return false; }
            return Time.time - clickTime < CD; 
        }
    }
}
