/*
 * Scrolls two ruler sprites from the main camera's DistanceCamera yaw and target pitch, and shows
 * both angles as whole-degree labels. The ruler offset wraps every rulerSize units, so a short
 * ruler seems to scroll forever. Labels are rewritten only when the truncated angle changes.
 */
using UnityEngine;

public class DataHud : MonoBehaviour
{
	public		tk2dBaseSprite		RulerHorizontal;
	public		tk2dBaseSprite		RulerVertical;

	public		float				rulerSize	=	0.5f;
	public		float				ratio		=	50.0f;

	public		tk2dTextMesh		yawText;
	public		tk2dTextMesh		pitchText;

	DistanceCamera	distCam;

	Vector3			horzRulerPos;
	Vector3			vertRulerPos;
	float			baseX;
	float			baseY;

	
	void Awake ()
	{
		distCam	=	Camera.main.GetComponent<DistanceCamera>();

		horzRulerPos	=	RulerHorizontal.transform.localPosition;
		vertRulerPos	=	RulerVertical.transform.localPosition;

		// Rest positions that the wrapped offsets are measured from.
		baseX	=	horzRulerPos.x;
		baseY	=	vertRulerPos.y;
	}
	
	void Update ()
	{
		// Example: Yaw 130, ratio 50 gives 2.6 % 0.5 = 0.1, so x = baseX - 0.1. The C# % keeps the
		// dividend's sign, so a negative yaw shifts the ruler the other way.
		horzRulerPos.x	=	baseX - (distCam.Yaw / ratio) % rulerSize;
		RulerHorizontal.transform.localPosition	=	horzRulerPos;

		vertRulerPos.y	=	baseY + (distCam.targetPitch / ratio) % rulerSize;
		RulerVertical.transform.localPosition	=	vertRulerPos;

		// The cast truncates toward zero, so the text is reassigned only when the whole degree
		// changes, not every frame.
		if ((int)distCam.targetPitch != lastpitch)
		{
			lastpitch	=	(int)distCam.targetPitch;
			pitchText.text	=	lastpitch.ToString() + "°";
		}

		if ((int)distCam.Yaw != lastyaw)
		{
			lastyaw	=	(int)distCam.Yaw;
			yawText.text	=	lastyaw.ToString() + "°";
		}

	}

	private int lastpitch;
	private int lastyaw;
}
