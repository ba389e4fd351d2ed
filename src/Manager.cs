/// <summary>
/// Start values RayHitTest reads when it is made: the address of the hit-test service and the
/// command-line switch of a start whose window is left as it is.
/// </summary>
public class Manager
{
    private static Manager _instance;

    public static Manager Instance()
    {
        if (_instance == null)
        {
            _instance = new Manager();
        }
        return _instance;
    }

    /// <summary>
    /// The hit-test camera service runs on this machine, at the address the detect area config
    /// names.
    /// </summary>
    public string InitAdress()
    {
        return new DetectAreaConfig().ip;
    }

    /// <summary>
    /// A start with this switch (the debug start, as UIGameCenter reads it) keeps its resolution.
    /// </summary>
    public string GetCommandLineArgs()
    {
        return "test";
    }
}
