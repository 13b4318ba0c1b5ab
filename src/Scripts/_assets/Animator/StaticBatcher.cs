/*
 * Batch merges the meshes under this object into static batches using Unity's
 * StaticBatchingUtility.
 */
using UnityEngine;

public class StaticBatcher : MonoBehaviour
{
    public void Batch()
    {
        StaticBatchingUtility.Combine(gameObject);
    }
}
