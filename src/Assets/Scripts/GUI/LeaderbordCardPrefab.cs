/*
 * Displays one leaderboard row and passes its clicks to the active battle list window. Setup fills
 * the row from an item and colours it by rank and by whether it is the local player's row.
 * SetLoading turns it back into a placeholder with no item. The stored item is what the click
 * handlers use, so the info button ignores clicks on a placeholder. The handlers are attached in
 * OnEnable and removed in OnDisable, so they only work while the card is active.
 */
using UnityEngine;
using System;

public class LeaderbordCardPrefab : MonoBehaviour {

// internal vars
	private LeaderboardItemDAO item;
	
// children
	public LevelAndNameCombo LnCombo;
	public tk2dTextMesh rankText;
	public tk2dTextMesh visitText;
	
	public tk2dUIItem infoButton;
	public tk2dUIItem visitButton;
	
	public tk2dBaseSprite RankIcon;
	public tk2dBaseSprite CardBgb;
	public tk2dBaseSprite TopMarker;
	
	//Colors
	public Color colorDefault;
	public Color colorPlayer;
	public Color colorGold;
	public Color colorSilver;
	public Color colorBronze;
	
	/// <summary>
	/// Set by LeaderboardPage from the card's position in the page, 0 at the top.
	/// </summary>
	public int index { get; set; }
	
	//---------------------------------------------------------------------------------
	
	void Awake() {
		visitText.text = StringDB.Get(268).ToUpper();
	}
	
	//---------------------------------------------------------------------------------
	void OnEnable() {
		infoButton.OnClick += OnBtnClicked;
		visitButton.OnClick += OnVisitBtnClicked;
		// Each time the card becomes active, its visit button starts hidden until ShowCardContext
		// picks this card.
		visitButton.gameObject.SetActive(false);
    }
	
	//---------------------------------------------------------------------------------
    void OnDisable() {
        infoButton.OnClick -= OnBtnClicked;
		visitButton.OnClick -= OnVisitBtnClicked;
    }
	
	//---------------------------------------------------------------------------------
	public void showContext(bool value) {
		visitButton.gameObject.SetActive(value);
	}
	
	//---------------------------------------------------------------------------------
	void OnVisitBtnClicked() {
		WinBattleList.ActiveInstance.OnVisitClicked(item);
	}
	
	//---------------------------------------------------------------------------------
	void OnBtnClicked() {
		if (item == null)
			return;
		// Clicking the player's own row does nothing, so only other players' cards open the
		// context.
		if (item._id == GameState.Player.DAO._id)
			return;
		
		WinBattleList.ActiveInstance.OnLeaderboardCardClicked(this);
	}
	
	//---------------------------------------------------------------------------------
	public void SetLoading() {
		CardBgb.color = colorDefault;
		LnCombo.gameObject.SetActive(false);
		rankText.gameObject.SetActive(false);
		RankIcon.gameObject.SetActive(false);
		TopMarker.gameObject.SetActive(false);
		// Placeholder cards stay active, so the page keeps its full length while data loads.
		this.gameObject.SetActive(true);
		showContext(false);
		item = null;
	}
	
	//---------------------------------------------------------------------------------
	public void Setup (LeaderboardItemDAO item) {
		
		this.showContext(false);
		this.item = item;
		LnCombo.Setup(item.level, item.name);
		rankText.text = item.rank.ToString();
		showContext(false);
		
		LnCombo.gameObject.SetActive(true);
		rankText.gameObject.SetActive(true);
		RankIcon.gameObject.SetActive(true);
		// Any rank under 4 shows the top marker with a white rank label and icon. Rank 1 gets
		// gold, rank 2 silver and any other rank under 4 bronze.
		TopMarker.gameObject.SetActive(item.rank < 4);
		if(item.rank < 4) {
			RankIcon.color = rankText.color = Color.white;
			if(item.rank == 1) {
				TopMarker.color = colorGold;
			} else if(item.rank == 2) {
				TopMarker.color = colorSilver;
			} else {
				TopMarker.color = colorBronze;
			}
		} else {
			RankIcon.color = rankText.color = colorPlayer;
		}
		
		if(item._id == GameState.Player.DAO._id) {
			CardBgb.color = colorPlayer;
			// Stores this card's index minus two in the battle list; a player card at index 5
			// stores 3.
			WinBattleList.ActiveInstance.PlayercardIndex = index-2;
			Debug.Log("PlayercardIndex: " + WinBattleList.ActiveInstance.PlayercardIndex);
		} else {
			CardBgb.color = colorDefault;	
		}
	}

}
