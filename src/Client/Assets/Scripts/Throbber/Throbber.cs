/*
 * Spins a wheel and controls its visibility globally: Show stores the flag and toggles the
 * registered object, while Awake registers its own object and applies the stored flag, so a Show
 * call made before Awake still takes effect.
 */
using UnityEngine;

public class Throbber : MonoBehaviour
{
    public GameObject Wheel;

    public float CircleSpeed = -1f;

    private static GameObject activeObject;
    
    public static void Show(bool value)
    {
        visible = value;
        if (activeObject != null)
        {
            activeObject.SetActive(value);
        }
    }

    private void Update()
    {
        Wheel.transform.Rotate(Vector3.forward, CircleSpeed * Time.deltaTime);
    }

    private void Awake()
    {
        activeObject = this.gameObject;
        base.gameObject.SetActive(visible);
    }

    private static bool visible = false;   
}
