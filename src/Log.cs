using UnityEngine;

public class Log : MonoBehaviour
{
    public static Log Instance { get; private set; }

    /// <summary>
    /// The last Awake wins, so only one Log should exist; Instance stays null until Awake runs.
    /// </summary>
    protected void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Print(aa.a.oi() + UpdateUtil.binaryPath);
    }

    public void Print(string str)
    {
        // Every line is prefixed with the current local time in the format that aa.a.ok() returns.
        Debug.Log(string.Format(aa.a.oj(), System.DateTime.Now.ToString(aa.a.ok())) + str);
    }
}
