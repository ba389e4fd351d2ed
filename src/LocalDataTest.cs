using UnityEngine;

/// <summary>
/// Test hook that loads all local data when the scene starts.
/// </summary>
public class LocalDataTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Loads everything on the first frame; all lookups before this return empty.
        LocalDataUtil.Awake();
    }

}
