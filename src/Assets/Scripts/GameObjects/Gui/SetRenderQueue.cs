/*
 * On enable, copies render queue values onto the renderer's materials by index and stops at the
 * shorter array. By default only the first material gets queue 3000.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	[SerializeField]
	protected int[] m_queues = new int[]{3000};
	
	protected void OnEnable()
	{
		// Renderer.materials returns per-renderer material instances, so other objects sharing the
		// material keep their queue.
		Material[]	mats	=	GetComponent<Renderer>().materials;	
		
		for(int i = 0; i < mats.Length && i < m_queues.Length; ++i)
		{
			mats[i].renderQueue = m_queues[i];
		}
	}
}
