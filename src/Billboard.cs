/*
 * Keeps the object facing a camera by setting its rotation in LateUpdate, using the camera passed
 * to Initialize or, when that is null, Camera.main.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Camera targetCamera;

    public void Initialize(Camera cam)
    {
        targetCamera = cam;
    }

    private void LateUpdate()
    {
        Camera camToFace = targetCamera;
        if (camToFace == null)
            camToFace = Camera.main;

        // Forward is set to the direction from the camera to the object, with world up kept as up.
        transform.rotation = Quaternion.LookRotation(
            transform.position - camToFace.transform.position,
            Vector3.up
        );
    }
}
