/*
 * Splits the screen once at start. The second camera gets a 350-pixel strip on the left and the
 * main camera gets the rest; on a 1920-wide screen, for example, the main view spans x 350 to
 * 1920. Screen size is read only here.
 */
using UnityEngine;

public class DevideCam : MonoBehaviour
{
    public Camera m_SecondCamera;
    private Camera m_FirstCamera;

    void Start()
    {
        m_SecondCamera.gameObject.SetActive(true);

        //second Camera
        m_SecondCamera.enabled = false;
        //pixel view port
        m_SecondCamera.pixelRect = new Rect(0, 0, 350, Screen.height);

        //selecting the main camera
        m_FirstCamera = Camera.main;
        //setting the first camera viewport
        m_FirstCamera.pixelRect = new Rect(350, 0, Screen.width - 350, Screen.height);

        // The second camera was disabled above, so this toggle turns it back on and both views
        // render.
        ToggleCamera(m_SecondCamera, m_FirstCamera);
    }


    void ToggleCamera(Camera cameraToggle, Camera cameraOutput)
    {
        //enable/disable camera
        cameraToggle.enabled = !cameraToggle.enabled;
    }

}
