/*
 * Copies the local Euler angles of the main camera's yaw object onto this object's world rotation
 * every frame. Start needs Camera.main to carry a DistanceCamera.
 */
using UnityEngine;

public class CameraFacer : MonoBehaviour
{

    [HeaderAttribute("Rotation")]
    private Vector3 rotation;

    private Transform camYaw;

    void Start()
    {
        camYaw = Camera.main.GetComponent<DistanceCamera>().cameraYaw.transform;

    }

    public void Update()
    {
        gameObject.transform.eulerAngles = camYaw.localEulerAngles;
    }
}
