/*
 * Plays the game's music and sound effects, and keeps the player's volume settings between
 * sessions. Music runs on one channel that switches between the main and battle themes using
 * HOTween volume fades. Most effects run on a growing pool of AudioSources copied from
 * BattlePrefab, while GUI and building clicks use their own fixed channels. Static helpers reach
 * the scene's single instance through ActiveInstance, which is set in Awake.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
	
public class Soundman : MonoBehaviour
{	
	public AudioClip MainTheme;
	public AudioClip staticNoise;
	public AudioClip BattleTheme;
	public AudioClip BattleWon;
	public AudioClip BattleLost;
	public AudioClip ZoomClip;
	
	public AudioClip CrystalSlot;
	public AudioClip CrystalRemove;
	public AudioClip LaunchUnitSnd;
	public AudioClip ReapBananaSnd;
	public AudioClip ReapIronSnd;
	public AudioClip ReapOxySnd;
	public AudioClip ReapEnergySnd;
	public AudioSource MusicChannel;
	public AudioSource BattleMusicChannel;
	public AudioSource GuiChannel;
	public AudioSource BuildingChannel;
	
	public AudioSource BattlePrefab;
	
	
	
	private static Soundman activeInstance;
	
	[Header("BattleSounds")]
	public AudioClip ShootLaser;
	[Header("GuiSounds")]
	public AudioClip[] MonkeyBarks;
	public AudioClip[] GuiBloops;
	public AudioClip[] BuildingPicks;
	
	public float MusicVolume = 1f;
	public float FxVolume = 1f;
	public float MusicFadeTime = 4f;
	/// <summary>
	/// Pool of effect channels created on demand. Channels are only ever added to it, never
	/// removed.
	/// </summary>
	List<AudioSource> Battlechannels = new List<AudioSource>();
	public int maxBattleChannels = 30;
	
	/// <summary>
	/// The new volume is saved, but it is only applied to sounds started after this call.
	/// </summary>
	public void ChangeFxVolumeTo(float value) {
		FxVolume = value;
		ValueStore.WriteFloat("FxVolume", value);
	}
	
	public void ChangeMusicVolumeTo(float value) {
		MusicVolume = value;
		ValueStore.WriteFloat("MusicVolume", value);
		MusicChannel.volume = value;
	}
	
	public AudioSource GetBattleChannel(bool forcePlay)
	{
		// An idle channel is reused before any new one is created.
		foreach (var channel in Battlechannels)
		{
			if (channel != null && !channel.isPlaying)
				return channel;
		}
		
		// With forcePlay set, a new channel is created even once maxBattleChannels has been
		// reached. Without it, a full pool of busy channels returns null, and the caller plays
		// nothing.
		if (Battlechannels.Count < maxBattleChannels || forcePlay)
		{
			AudioSource newChannel = (AudioSource)Instantiate(BattlePrefab);
			Battlechannels.Add(newChannel);
			return newChannel;
		}
		return null;
	}
	
	public static Soundman ActiveInstance 
	{ 
		get
		{
			return activeInstance;
		} 
	}
	
	private void  Awake ()
	{
		activeInstance = this;
		// The saved volumes are read back here, defaulting to 1 when nothing has been saved.
		FxVolume = ValueStore.ReadFloat("FxVolume", 1f);
		MusicVolume = ValueStore.ReadFloat("MusicVolume", 1f);
		
	}

	private void OnEnable()
	{
		if (NetworkConnection.IsOpen())
		{
			startMainLoop();
		}
	}
	
	private void OnDisable()
	{
	}
	
	public void PlayWinFanfare(bool hasWon)
	{
		AudioClip clip = BattleWon;
		if (!hasWon) clip = BattleLost;

		var channel = GetBattleChannel(true);
		if (channel != null)
		{
			channel.clip = clip;
			channel.volume = FxVolume;
			channel.pitch = 1;
			channel.Play();
		}
	}
	
	/// <summary>
	/// Pitch is not set here, so a reused pool channel keeps whatever pitch its last sound used.
	/// </summary>
	private static void PlayGuiSound(AudioSource channel, AudioClip randy)
	{
		if (channel != null)
		{
			channel.clip = randy;
			channel.volume = ActiveInstance.FxVolume;
			channel.Play();
		}
	}

	public void playResourceSound( Currencies currency)
	{
		switch (currency) {
		case Currencies.Iron:
			PlayBattleSound( ReapIronSnd, 1f, .5f, 1.5f, true);
			break;
		case Currencies.Banana:
			PlayBattleSound( ReapBananaSnd, 1f, .5f, 1.5f, true);
			break;
		case Currencies.Oxygen:
			PlayBattleSound( ReapOxySnd, 1f, .8f, 1.2f, true);
			break;
		case Currencies.Energy:
			PlayBattleSound( ReapEnergySnd, 1f, .5f, 1.5f, true);
			break;
		}
	}
	
	public void setBattleLoop( bool value)
	{
		if (value)
		{
			// Entering battle fades the music out in half a second, then the battle theme fades
			// in. Leaving battle fades out over the full MusicFadeTime, then the main theme
			// restarts at full music volume with no fade-in.
			HOTween.To(MusicChannel, .5f, new TweenParms().Prop ("volume", 0).OnComplete(() => {startBattleLoop();}));
		}
		else
		{
			HOTween.To(MusicChannel, MusicFadeTime, new TweenParms().Prop ("volume", 0).OnComplete(() => {startMainLoop();}));
		}
	}
	
	public void PlayGui( AudioClip clip, float minPitch = .5f, float maxPitch = 1.5f)
	{
		GuiChannel.clip = clip;
		GuiChannel.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
		GuiChannel.volume = ActiveInstance.FxVolume;
		GuiChannel.Play();
	}
	
	public void startBattleLoop()
	{
		MusicChannel.clip = BattleTheme;
		MusicChannel.volume = 0;
		MusicChannel.Play();
		// With the default MusicFadeTime of 4, the battle theme fades in over 0.8 seconds.
		HOTween.To(MusicChannel, MusicFadeTime * .2f, new TweenParms().Prop ("volume", MusicVolume));
	}
	
	public void startMainLoop()
	{
		MusicChannel.volume = MusicVolume;
		MusicChannel.clip = MainTheme;
		MusicChannel.Play();
	}
	
	public AudioSource PlayBattleSound(AudioClip clip, float volume = 1, float minPitch = .5f, float maxPitch = 1.5f, bool forcePlay = false)
	{
		var battleChannel = GetBattleChannel(forcePlay);
		if (battleChannel != null)
		{
			battleChannel.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
			battleChannel.clip = clip;
			battleChannel.volume = FxVolume * volume;
			battleChannel.Play();
		}
		return battleChannel;
	}
	
	public static void PlayGuiBloop()
	{
		AudioClip[] bloops = ActiveInstance.GuiBloops;
		if (bloops.Length > 0)
		{
			// The integer Random.Range leaves out its upper bound, so the index always falls
			// inside the array.
			AudioClip randy = bloops[UnityEngine.Random.Range(0,bloops.Length)];
		    PlayGuiSound(ActiveInstance.GuiChannel, randy);
		}
	}
	
	public static void PlayBuildingPick(bool withShake = false)
	{
		AudioClip[] clips = ActiveInstance.BuildingPicks;
		if (clips.Length > 0)
		{
			AudioClip randy = clips[UnityEngine.Random.Range(0,clips.Length)];
			PlayGuiSound(ActiveInstance.BuildingChannel, randy);
			if (withShake)
				CameraShake.ActiveInstance.ShakeMedium();
		}
	}
	
	public void MonkeyCheer( float duration)
	{
		// Schedules four barks per second of duration at random times within that span; for
		// example, 2.5 seconds gives 10 barks.
		for (int i = (int)(duration * 4); i>0; i--)
		{
			float time = UnityEngine.Random.Range(0f, duration);
			Invoke("PlayMonkeyBark", time);
		}
	}
	
	public void DimMusic(float multiplier, float duration)
	{
		HOTween.To(MusicChannel, .5f, new TweenParms().Prop ("volume", MusicVolume * multiplier));
		// After duration seconds, unDimMusic restores the volume, which it reaches through an
		// Invoke by name.
		Invoke("unDimMusic", duration);
	}
	
	void unDimMusic()
	{
		HOTween.To(MusicChannel, .5f, new TweenParms().Prop ("volume", MusicVolume));
	}
	
	public void PlayMonkeyBark()
	{
		AudioClip[] barks = ActiveInstance.MonkeyBarks;
		if (barks.Length > 0)
		{
			AudioClip randy = barks[UnityEngine.Random.Range(0,barks.Length)];
			// Barks do not force a channel, so when the pool is full and busy, that bark is
			// skipped.
			var chnnl = ActiveInstance.GetBattleChannel(false);
		    PlayGuiSound(chnnl, randy);
		}
	}
	
	public void  LaunchUnit ()
	{
		var battleChannel = GetBattleChannel(true);
		if (battleChannel != null)
		{
			battleChannel.pitch = UnityEngine.Random.Range(.7f, 1.2f);
			battleChannel.clip = LaunchUnitSnd;
			battleChannel.volume = FxVolume;
			battleChannel.Play();
		}
	}
	
	public void  PlayZoom ()
	{
		var battleChannel = GetBattleChannel(true);
		if (battleChannel != null)
		{
			battleChannel.pitch = UnityEngine.Random.Range(.7f, 1.2f);
			battleChannel.clip = ActiveInstance.ZoomClip;
			battleChannel.volume = FxVolume;
			battleChannel.Play();
		}
	}
}
