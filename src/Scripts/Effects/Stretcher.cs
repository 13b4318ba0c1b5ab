/*
 * Keeps this object at StartAnchor with its forward axis aimed at StopAnchor, and sets local z
 * scale to the distance between them, every frame and in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class Stretcher : MonoBehaviour
{
    [SerializeField]
    public Transform StartAnchor;
    [SerializeField]
    public Transform StopAnchor;

    void Update()
    {
        if (StartAnchor == null || StopAnchor == null) return;

        Vector3 startPos = StartAnchor.position;
        Vector3 stopPos = StopAnchor.position;
        transform.position = startPos;
        transform.LookAt(stopPos);
        Vector3 scale = transform.localScale;
        scale.z = Vector3.Distance(stopPos, startPos);
        transform.localScale = scale;
    }
}
