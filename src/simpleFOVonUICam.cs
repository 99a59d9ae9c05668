/*
 * Copies the main camera's field of view to the UI camera every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

public class simpleFOVonUICam : MonoBehaviour
{
    public Camera mainCam;
    public Camera uiCam;

    void Update()
    {
        uiCam.fieldOfView = mainCam.fieldOfView;
    }
}
