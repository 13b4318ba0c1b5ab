/*
 * Manages one page of leaderboard cards. initPageGraphics builds a fixed column of card instances
 * once, and SetLoading and SetData reuse those same cards to show placeholders or rows of data.
 * Both also move the whole page to a vertical slot. ShowCardContext lets at most one card show its
 * visit button.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class LeaderboardPage : MonoBehaviour {

	public int page;
	public int numItems;
	
	/// <summary>
	/// Filled only by initPageGraphics, in the same order as each card's index, top to bottom.
	/// </summary>
	List<LeaderbordCardPrefab> cards = new List<LeaderbordCardPrefab>();
		
	//---------------------------------------------------------------------------------
	public void ShowCardContext(LeaderbordCardPrefab clickedCard) {
		foreach(LeaderbordCardPrefab card in cards) {
			// Each card gets the result of the comparison, so the clicked card shows its visit
			// button and every other card hides it; a null argument hides them all.
			card.showContext(card == clickedCard);
		}
	}
	
	//---------------------------------------------------------------------------------
	public void initPageGraphics (int numCardsPerPage, float cardSpacing, LeaderbordCardPrefab prefab)
	{
		Vector3 listPosition = Vector3.zero;
		
		for(int i=0; i<numCardsPerPage; i++)  {
			LeaderbordCardPrefab cardInstance = (LeaderbordCardPrefab)Instantiate(prefab);
			cardInstance.transform.parent = transform;
			cardInstance.transform.localPosition = listPosition;
			cardInstance.index = i;
			// Each card sits cardSpacing below the one before it; with a spacing of 0.5 the cards
			// land at y 0, -0.5, -1.0 and so on.
			listPosition.y -= cardSpacing;
			this.cards.Add(cardInstance);
		}
	}
	
	public void SetLoading (float yPosition) {	// position is on localspace, so we need to inverse it
		gameObject.SetActive(true);
		Vector3 pos = Vector3.zero;
		pos.y = -yPosition;
		transform.localPosition = pos;
		
		foreach(LeaderbordCardPrefab card in cards) {
			card.SetLoading();
		}
	}
	
	public void SetData (Collection<LeaderboardItemDAO> items, int page, float yPosition) { // position is on localspace, so we need to inverse it
		numItems = 0;
		this.page = page;
		int i = 0;
		Vector3 pos = Vector3.zero;
		pos.y = -yPosition;
		transform.localPosition = pos;
		gameObject.SetActive(true);
		if(yPosition < 0) Debug.LogError("shit");
		foreach (LeaderbordCardPrefab card in cards) {
			// When fewer items arrive than there are cards, the remaining cards go back to the
			// loading state rather than keeping old rows, so numItems ends as the smaller of
			// items.Count and the card count.
			if(items.Count > i) {
				card.Setup(items[i]);
				card.gameObject.SetActive(true);
				numItems++;
			} else {
				card.SetLoading();
			}
			
			i++;
		}
	}
}
