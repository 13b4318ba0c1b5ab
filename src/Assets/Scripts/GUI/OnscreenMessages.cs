/*
 * Keeps on-screen message cards in a vertical stack and removes them oldest first once their kill
 * time has passed. Enqueue takes a card from the pool or creates one, places it below the earlier
 * cards, sets its kill time and starts the static noise. Update removes one expired card at a
 * time: it dequeues the card, slides the whole stack up by that card's height and fades the card
 * out, which returns it to the pool. Cards call TickText while typing and KillStatic when done.
 * Awake registers the single active instance that Message and the cards use.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;
using System;

public class OnscreenMessages : MonoBehaviour {
		
	// Store messages for onscreen display
	
	private float messageDuration = 5.0f;
	
	/// <summary>
	/// Kept in enqueue order, and kill times rise with each enqueue, so the head is always the next
	/// to expire.
	/// </summary>
	Queue<OnscreenMessage> messages = new Queue<OnscreenMessage>();
	
	// Message Prefab
	public OnscreenMessage messagePrefab;
	
	// Card Height for dynamic move up
	private float totalCardHeight = 0f-0.08f;
	
	// Colors
	public Color defaultColor = Color.white;
	public Color alertColor = Color.red;
	public Color greenColor = Color.green;
	public Color achievementColor = Color.magenta;
	public Color copperColor = Color.yellow;
	public Color jewelColor = Color.blue;
	
	//-------Ticksound----
	public float TickInterval = 0.125f;
	public float PitchMin = 0.5f;
	public float PitchMax = 1.5f;
	public float TickVariation;
	//--------------------
	
	//------Staticloop----
	public AudioClip TickClip;
	private AudioSource StaticSource;
	
	
	//--------------------
	private OnscreenMessage killMessage;
	private float lastKillTime;
	
	List<OnscreenMessage> cached = new List<OnscreenMessage>();
	
	private static OnscreenMessages activeInstance = null;
	public static OnscreenMessages ActiveInstance {
		get {
			return activeInstance;
		}
	}
	
	
	//-----------------------------------------------------------------------------
	//Static messages
	public static bool BlockMessages;
	//--------------------
	
	
	void Update() {
		// Only one removal runs at a time, because isTweening stays true until the half-second
		// slide of the stack finishes.
		if(messages.Count > 0 && messages.Peek().KillTime < Time.time && !this.isTweening)  {

			isTweening = true;
			killMessage = messages.Dequeue();
			
			// The stack moves up by the removed card's height, and x and z return to the position
			// recorded in Awake.
			Vector3 newpos = new Vector3(this.basePosition.x, this.transform.localPosition.y + killMessage.getHeight(), this.basePosition.z);
			
			HOTween.To(this.gameObject.transform, 0.5f, new TweenParms().Prop("localPosition", newpos, false).OnComplete(this.enableTween));
			
			killMessage.Fadeout();
			
		}
	}
	
	//-------Ticksound----
	float currentTickInterval;
	//--------------------
	
	//-----------------------------------------------------------------------------
	bool isTweening = false;
	void enableTween() {
		this.isTweening = false;
	}
	
	float lastTicktime;
	//-----------------------------------------------------------------------------
	public void TickText() {
		// Ticks are rate limited. The next interval is TickInterval plus random jitter within
		// TickVariation, so with 0.125 and 0.025 it falls between 0.1 and 0.15 seconds.
		if(Time.time - lastTicktime > currentTickInterval) {
			lastTicktime = Time.time;
			currentTickInterval = TickInterval + UnityEngine.Random.Range(-TickVariation, TickVariation);
			if(Soundman.ActiveInstance != null) {
				Soundman.ActiveInstance.PlayBattleSound(this.TickClip, 0.5f, PitchMin, PitchMax, true);
			}
			
		}
	}
	
	//-----------------------------------------------------------------------------
	void killKillMessage() {
		if(this.killMessage != null) {
			Destroy(this.killMessage.gameObject);
		}
	}
	
	Vector3 basePosition;
	
	//-----------------------------------------------------------------------------
	void Awake() {
		activeInstance = this;
		basePosition = this.transform.localPosition;
	}
	
	//-----------------------------------------------------------------------------
	public void Enqueue(string message, Color col, bool isDebugMsg = false) {
		
		// && binds tighter than ||, so a message that is not alert-coloured is dropped when the
		// player has no crystals or whenever BlockMessages is set. Alert-coloured messages always
		// pass.
		if(col != alertColor && GameState.Player != null && GameState.Player.Crystals.Count == 0 || (BlockMessages && col != alertColor) ) {
			return;
		}
		
		OnscreenMessage msg = getFromCache();
		
		msg.transform.parent = this.gameObject.transform;
		msg.transform.localScale = Vector3.one;
		msg.transform.localPosition = new Vector3(0f, totalCardHeight, 0f);
		
		float message_kill_time = Time.time + messageDuration;
		// A message normally lives five seconds. If that would end less than two seconds after the
		// previous kill time, it ends half a second after it instead. With the previous at 10 and
		// the time now 6.5, 11.5 minus 10 is 1.5, so it becomes 10.5.
		if(message_kill_time - lastKillTime < 2.0f ) {
			message_kill_time = lastKillTime + 0.5f;
		}
		
		msg.setMessage(message, message_kill_time, col, isDebugMsg);
		
		messages.Enqueue(msg);
		
		// The next card goes below this one.
		totalCardHeight -= msg.getHeight();
		lastKillTime = message_kill_time;
		
		msg.gameObject.SetActive(true);
		
		if(Soundman.ActiveInstance != null) {
			// Only the latest static source is kept, so KillStatic stops only that one.
			this.StaticSource = Soundman.ActiveInstance.PlayBattleSound(Soundman.ActiveInstance.staticNoise, 0.75f, 0.8f, 1.2f, true);
		}
	}
	
	//-----------------------------------------------------------------------------
	public void KillStatic() {
		if(this.StaticSource != null && this.StaticSource.isPlaying) {
			this.StaticSource.Stop();
		}
	}
	
	//-----------------------------------------------------------------------------
	private OnscreenMessage getFromCache() {
		OnscreenMessage m = null;
		// Reuses the oldest pooled card first.
		if(cached.Count > 0) {
			m = cached[0];
			cached.RemoveAt(0);
			return m;
		}
		return (OnscreenMessage) Instantiate(messagePrefab);
	}
	
	//-----------------------------------------------------------------------------
	public void returnToCache(OnscreenMessage msg) {
		cached.Add(msg);
	}
	
	

}
