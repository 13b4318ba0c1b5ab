/*
 * Places an icon over a 3D planet that shows the planet's name and campaign status, and on click
 * asks the world view to focus that planet. Init must run before SetZoomtarget, because it caches
 * the follower that SetZoomtarget points at the planet. ShowIcon needs the planet that
 * SetZoomtarget stores. Clicks do nothing while the static BlockInteraction is set.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Follow3dObject2))]
public class PlanetIcon: MonoBehaviour
{
	public tk2dSprite sprite;
	public tk2dTextMesh title;
	public tk2dTextMesh subtitle;
	public tk2dUIItem trigger;
	public tk2dSprite lockMark;
	public tk2dSprite checkMark;
	public GameObject explosion;
	private Follow3dObject2 follower;
	private Planet planet;
	private bool isCampaignLocked;
	private bool isCampaignDone;
	private bool isCampaignCurrent;
	public static bool BlockInteraction; 
	public CampaignChapter campaignChapter;
	Color planetBaseColor;
	
	public void Init(Color color)
	{
		planetBaseColor = color;
		sprite.color = color;
		title.color = color;
		subtitle.color = color;
		lockMark.gameObject.SetActive(false);
		checkMark.gameObject.SetActive(false);
		follower = GetComponent<Follow3dObject2>();
	}
	
	public void SetupCampaign(CampaignChapter chapter, int chapterStatus)
	{
		campaignChapter = chapter;
		
		explosion.gameObject.SetActive(false);
		
		title.text = StringDB.Get(chapter.NameRef);
		subtitle.text = StringDB.Get(275).ToUpper() + " " + chapter.ChapterID;
		isCampaignLocked = chapterStatus == CampaignManager.CampaignChapterStatusLocked;
		isCampaignDone = chapterStatus == CampaignManager.CampaignChapterStatusDone;

		// The explosion appears only if the previous call marked this chapter current and this
		// call marks it done. That is why it must run before isCampaignCurrent is reassigned
		// below.
		if (isCampaignDone && isCampaignCurrent)
			explosion.gameObject.SetActive(true);
	
		isCampaignCurrent = chapterStatus == CampaignManager.CampaignChapterStatusCurrent;
		lockMark.gameObject.SetActive(isCampaignLocked);
		checkMark.gameObject.SetActive(isCampaignDone);
		
		// Locked takes precedence over done. Any other status falls back to the color stored by
		// Init.
		if (isCampaignLocked) {
			subtitle.color = title.color = sprite.color = lockMark.color;
		}
		else if (isCampaignDone) {
			subtitle.color = title.color = sprite.color = checkMark.color;
		}
		else {
			subtitle.color = title.color = sprite.color = planetBaseColor;
		}
	}
	
	public void SetZoomtarget(Planet value)
	{
		planet = value;
		follower.target = planet.planetObj.transform;
		if (planet.IsArenaPlanet)
		{
			title.text = StringDB.Get(289);
			subtitle.text = StringDB.Get(276).ToUpper();
			return;
		}
		// Campaign planets keep the text set by SetupCampaign.
		if (planet.IsCampaignPlanet)
			return;
		if (planet.IsPlayerPlanet)
		{
			title.text = StringDB.Get(288) + " " + GameState.Player.DAO.name;
			subtitle.text = StringDB.Get(277).ToUpper();
		}
	}
	
	public void ShowIcon(bool value)
	{	
		// Cancels a pending ShowDelayed, so hiding within the half second is not undone and
		// repeated calls do not queue several reveals.
		CancelInvoke();	
		if (value)
		{
			if (planet.IsReplayPlanet) {
				return;
			}
			
			Invoke("ShowDelayed", .5f);
		}		
		else if (gameObject.activeSelf)
		    gameObject.SetActive(false);
	}
	
	private void OnEnable()
	{
		// Pairing this with OnDisable keeps one click handler attached only while the icon is
		// active.
		trigger.OnClick += ZoomInOnPlanet;
	}
	
	private void OnDisable()
	{
		trigger.OnClick -= ZoomInOnPlanet;
	}
	
	private void OnDestroy()
	{
	}
	
	private void Awake()
	{
		gameObject.SetActive(false);
	}
	
	private void ZoomInOnPlanet()
	{
		if (BlockInteraction)
			return;
		
		if (isCampaignLocked)
		{
			Message.show(StringDB.Get(273), Message.AlertColor);
		} 
		else if (isCampaignDone)
		{
			Message.show(StringDB.Get(274), Message.AlertColor);
		}
		// Both message branches end here, so locked or done chapters never focus the camera.
		if (isCampaignLocked || isCampaignDone)
		{
			return;
		}
		WorldViewManager.ActiveInstance.FocusOnPlanet(planet);
	}
	
	private void ShowDelayed()
	{
		gameObject.SetActive(true);
	}
}
