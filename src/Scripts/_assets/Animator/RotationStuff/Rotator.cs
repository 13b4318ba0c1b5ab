/*
 * Spins rotObject around its local y axis at RotationPerSecond degrees per second, starting from
 * the angles it had in Start.
 */
using UnityEngine;
 
/// <summary>
/// Simple rotator
/// </summary>
public class Rotator : MonoBehaviour
{
    public GameObject rotObject;
 
    private Vector3 rotation;
    public float RotationPerSecond = 1;
 
    void Start()
    {
        rotation = rotObject.transform.localEulerAngles;
    }
 
    void Update()
    {
        rotation.y += RotationPerSecond * Time.deltaTime;

        rotObject.transform.localEulerAngles = rotation;
    }
 
}
