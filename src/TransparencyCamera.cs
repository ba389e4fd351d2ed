/*
 * Post-processes the camera's rendered image by blitting it through the assigned material.
 */
using UnityEngine;

public class TransparencyCamera : MonoBehaviour
{
    [SerializeField] private Material m_Material = null;

    void Start()
    {
    }

    private void OnRenderImage(RenderTexture from, RenderTexture to)
    {
        Graphics.Blit(from, to, m_Material);
    }
}
