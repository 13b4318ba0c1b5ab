/*
 * Displays an integer whose setter rewrites the text, so HOTween animating Amount by name updates
 * the label on every step. SetValue records the target and skips when unchanged.
 */
using UnityEngine;
using Holoville.HOTween;

[RequireComponent(typeof(tk2dTextMesh))]
public class TweenableNumberText : MonoBehaviour
{
	private tk2dTextMesh	AmountText;

	public int Amount {
		get {
			return _amount;
		}
		set {
			_amount = value;
			AmountText.text	=	value.ToString();
		}
	}

	public		int	TargetAmount;

	public		float	tweenDuration	=	0.9f;

	/// <summary>
	/// Starts at -1, so a first SetValue(0) still writes the text.
	/// </summary>
	private int _amount = -1;

	void Awake ()
	{
		AmountText	=	GetComponent<tk2dTextMesh>();
	}

	void OnEnable ()
	{
		
	}

	void OnDisable ()
	{
		
	}

	public void SetValue(int value, bool doTween=true)
	{
		TargetAmount	=	value;

		if (Amount == value)
			return;

		if (doTween)
		{
			// The string must match the Amount property's name for HOTween to find it.
			HOTween.To(this, tweenDuration, new TweenParms().Prop("Amount", value));
		}
		else
		{
			Amount	=	value;
		}
	}
}
