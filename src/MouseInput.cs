/*
 * Zooms the assigned camera by the mouse scroll-wheel axis times zoomSpeed each frame, unless WAS
 * reports remote control.
 */
using UnityEngine;

class MouseInput : MonoBehaviour
{
    public MoleculeCamera myCamera;

    public float zoomSpeed;

    // Update is called once per frame
    void Update()
    {
        if (!Singleton<WAS>.Instance.IsRemoteControlled)
        {
            float input = Input.GetAxis("Mouse ScrollWheel");
            if (Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                myCamera.Zoom(input * zoomSpeed);
            }
        }
    }
}
