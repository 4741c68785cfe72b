/*
 * Copies each rendered camera image to its destination through Material's shader.
 */
using UnityEngine;

public class MainCameraBehaviour : MonoBehaviour
{
    public Material Material;
    
    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(src, dest, Material);
    }
}
