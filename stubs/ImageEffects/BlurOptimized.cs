// Stand-in for Unity's Standard Assets image effect BlurOptimized; not the real thing. Nothing is
// drawn here: the component only holds the settings the scripts set.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3.0f;
        public int blurIterations = 2;
        public Shader blurShader;
    }
}
