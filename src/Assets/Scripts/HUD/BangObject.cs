using UnityEngine;
using System.Collections;

public class BangObject : MonoBehaviour {

	public float HitTime = 0.1f;//seconds it takes to move cam to target
	public float RetractTime = 0.2f;//seconds it takes to move cam to target
	private Vector3 positionHit = Vector3.zero;
	private Vector3 positionBase;
	private Vector3 positionCurrent;

	private float speed = 1;

	public Vector3 BangHeight;

	private bool inited = false;
	
	void Awake () {
		
	}

	private void Init() {
		positionBase = gameObject.transform.localPosition;
		positionHit = gameObject.transform.localPosition+BangHeight;
		positionCurrent = positionBase;
		inited = true;
	}
	
	void OnEnable () {
	}

	public void Bang() {
		if (!inited)
			Init ();

		StopAllCoroutines ();
		StartCoroutine ("HitSequence");
	}

	private IEnumerator HitSequence () {
		float distLeft = Vector3.Distance(positionCurrent, positionHit);

		Debug.Log("dl " + distLeft);

		// Move our position a step closer to the target.
		while(distLeft > 0.001f)
 		{
			float step = speed * Time.deltaTime;
			positionCurrent = Vector3.MoveTowards(positionCurrent, positionHit, step);
			gameObject.transform.localPosition = positionCurrent;

			distLeft = Vector3.Distance(positionCurrent, positionHit);

			yield return null;
		}

		StartCoroutine ("RetractSequence");
	}

	private IEnumerator RetractSequence () {
		float distLeft = Vector3.Distance(positionCurrent, positionBase);
		
		// Move our position a step closer to the target.
 		while(distLeft > 0.001f)
		{
			float step = speed * Time.deltaTime;
			positionCurrent = Vector3.MoveTowards(positionCurrent, positionBase, step);
			gameObject.transform.localPosition = positionCurrent;
			
			distLeft = Vector3.Distance(positionCurrent, positionBase);

			
			yield return null;
		}
	}
}
