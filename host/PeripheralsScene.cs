using UnityEngine;

namespace Host
{
    /// <summary>
    /// The hit-test part of the scenes: RayHitTest, which turns the camera's hit points into taps
    /// for the ordered-canvas click system, and the launcher that starts the hit detection (as the
    /// program has it, it takes the Android camera path, whose start is refused off a device).
    /// </summary>
    public static class PeripheralsScene
    {
        public static void Build()
        {
            new GameObject("RayHitTest").AddComponent<RayHitTest>();
            // Its own object: a second launcher (after a scene load) destroys the object it is on.
            new GameObject("HitTestLauncher").AddComponent<AndroidHitTestLauncher>();
        }
    }
}
