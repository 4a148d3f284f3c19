using UnityEngine;

/// <summary>
/// A foreground camera that renders the tracked content with the AR projection.
/// </summary>
public class ZalraVikCamera : MonoBehaviour
{
    public bool initCamera(float nearClip, float farClip, Matrix4x4 projectionMatrix, ref bool requestsNoBackground)
    {
        Camera c = GetComponent<Camera>();
        if (c == null)
        {
            return false;
        }
        c.orthographic = false;
        c.nearClipPlane = nearClip;
        c.farClipPlane = farClip;
        c.projectionMatrix = projectionMatrix;
        return true;
    }
}
