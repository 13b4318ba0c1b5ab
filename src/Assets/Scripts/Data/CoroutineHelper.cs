using UnityEngine;

// The behaviour that static classes run their coroutines on: Unity adds no bare MonoBehaviour.
public class CoroutineHelper : MonoBehaviour {
}
