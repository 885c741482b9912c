using UnityEngine;

/// <summary>
/// Tells which camera is showing the scene, so speech bubbles can face it.
/// </summary>
public class CameraSwitchScreen : MonoBehaviour
{
    public Camera getActiveCamera()
    {
        return Camera.main;
    }
}
