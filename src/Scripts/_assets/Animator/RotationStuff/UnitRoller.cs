/*
 * Rolls the object around local z by how it is turning. Each frame its yaw is compared with the
 * previous frame's.
 */
using UnityEngine;
 
public class UnitRoller : MonoBehaviour
{
    private float currentRoll = 0;
    private Vector3 rotation = Vector3.zero;
    private float lastUnitYaw = 0;
    private float thresh = 0.01f;

    void Update()
    {
        // A yaw gain above 0.01 adds a degree of roll, a loss subtracts one, and otherwise roll
        // decays by 10% per frame. There is no cap, so 30 frames of turning give 30 degrees.
        float change = this.transform.localEulerAngles.y - lastUnitYaw;
        lastUnitYaw = this.transform.localEulerAngles.y;

        if (change > this.thresh)
        {
            currentRoll++;
        }
        else if (change < -this.thresh)
        {
            currentRoll--;
        }
        else
            currentRoll *= 0.9f;

        rotation.x = this.transform.localEulerAngles.x;
        rotation.y = this.transform.localEulerAngles.y;
        rotation.z = currentRoll;
        this.transform.localEulerAngles = rotation;
        Debug.Log("unitroll " + currentRoll);
    }
 
}
