/*
 * One message card that slides in from the left and types out its text over one second. When faded
 * it slides back out, deactivates and returns itself to the OnscreenMessages pool. Typing works by
 * HOTween animating TextLength from 0 to the message length. Each step shows a longer prefix of
 * the text and plays a tick. Height is measured from the estimated text bounds so the owner can
 * stack the cards.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class OnscreenMessage : MonoBehaviour {
	
	//Children
	public tk2dTextMesh texMesh;
	/// <summary>
	/// Game time after which the owner begins removing this card from its queue.
	/// </summary>
	public float KillTime;
	//Bgs
	public tk2dSlicedSprite bgSprite;
	public tk2dSlicedSprite holderSprite;
	private Vector3 cachePos;
	//
	
	private float fadeVelocity = 0.01f;
	private string text = "We have a new Message! With a long text to show two lines!";

	private int _textLength;
	Color baseColor;
	
	//-----------------------------------------------------------------------------
	public void Fadeout() {
		
		Vector3 newpos = this.transform.localPosition;
		newpos.x -= 2.6f;
				
		// Tweens the card 2.6 units to the left, and only when that finishes is the card
		// deactivated and returned to the pool.
		HOTween.To(this.transform, 0.25f, new TweenParms().Prop("localPosition", newpos, false)
						 .OnComplete(returnToCache));
		
	}
	//-----------------------------------------------------------------------------
	public void returnToCache() {
		this.gameObject.SetActive(false);
		OnscreenMessages.ActiveInstance.returnToCache(this);
	}
	
	
	//-----------------------------------------------------------------------------
	public int TextLength {
		get {
			return this._textLength;
		}
		set {
		
			// A new value plays the typing tick; setting the same value again while the full text
			// is already shown stops the static loop.
			if(this._textLength != value) {
				OnscreenMessages.ActiveInstance.TickText();
			} else if (this._textLength == this.text.Length) {
				OnscreenMessages.ActiveInstance.KillStatic();
			}
			this._textLength = value;
			
			// Shows the first value characters, so value must stay between 0 and the text length
			// or Substring throws.
			this.texMesh.text = this.text.Substring(0,value);	
		}
	}
	
	void OnDisable() {
	}
	
	//-----------------------------------------------------------------------------
	void TintBase() {
		this.bgSprite.color =  baseColor;
	}
	//-----------------------------------------------------------------------------
	public void setMessage(string message, float killTime, Color col, bool isDebugMsg = false) {
		// Resets the typing progress so a reused card starts empty.
		_textLength = 0;
		
		this.baseColor = col;
		TintBase();
		
		text = message;
		this.texMesh.text = string.Empty;
		float height = getHeight() - 0.02f;
		
		this.KillTime = killTime;
		HOTween.To(this, 1.0f, new TweenParms().Prop("TextLength", message.Length));
		
		if(isDebugMsg) {
			this.texMesh.scale = new Vector3(0.6f, 0.6f, 0.6f);
		}
		
		// Sprite dimensions are in hundredths of a world unit before scale, so a height of 0.5
		// with a y scale of 2 gives 25.
		this.bgSprite.dimensions = new Vector2(this.bgSprite.dimensions.x, height*100 / this.bgSprite.scale.y);
		
		Vector3 newpos = this.transform.localPosition;
		newpos.x -= 2.6f;
		
		// From animates starting at the offset position and ending at the current one, so the card
		// slides in from 2.6 units to the left.
		HOTween.From(this.transform, 0.25f, new TweenParms().Prop("localPosition", newpos, false));
	}
	//-----------------------------------------------------------------------------
	public float alpha {
		get { return this.texMesh.color.a; }
			
		set {
			// A falling alpha also moves the card up by fadeVelocity each time, so it drifts
			// upward as it fades.
			if(value < texMesh.color.a) {
				cachePos = this.gameObject.transform.position;
				cachePos.y += fadeVelocity;
				this.gameObject.transform.position = cachePos;
			}
			this.texMesh.color = new Color(texMesh.color.r, texMesh.color.g, texMesh.color.b, value);
		}
	}
	
	//-----------------------------------------------------------------------------
	public float getHeight() {
		// The 0.17 added to the text bounds is padding, and it is part of every stacking step.
		return this.texMesh.GetEstimatedMeshBoundsForString(this.text).size.y + 0.17f;
	}
}
