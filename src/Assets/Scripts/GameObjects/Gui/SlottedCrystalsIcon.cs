/*
 * Resets every slot sprite to Colors[0], then tints each occupied slot with the colour at the
 * crystal template's Color value. Unit crystals come from the player's slotted crystals, and
 * building crystals come from the player or the opponent.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlottedCrystalsIcon : MonoBehaviour
{
	public		tk2dSprite[]	Slots;
	public		Color[]			Colors;
	
	
	public void SetupUnit(Unit unit){
		foreach(tk2dSprite spt in Slots){
			spt.color=Colors[0];
		}
		
		List<Crystal> crystals=new List<Crystal>();

		GameState.FindSlottedPlayerUnitCrystals(unit.DAO.id,crystals);
		
		foreach(Crystal crystal in crystals){
			// slot_pos must be a valid index into Slots, and the template colour's enum value must
			// be a valid index into Colors.
			Slots[crystal.CrystalDAO.slot_pos].color=Colors[(int)crystal.Template.Color];
		}
	}
	
	public void SetupBuilding(Building bldg){
		foreach(tk2dSprite spt in Slots){
			spt.color=Colors[0];
		}
		
		List<Crystal> crystals=new List<Crystal>();

		//user slotted crystals are fed the self/enemy
		User user=GameState.Player;
		// Outside home mode, the building belongs to the opponent being viewed, so the opponent's
		// crystals are shown.
		if(!GuiMain.ActiveInstance.HomeMode)
		{
			user=GameState.Opponent;
		}
		
		user.FindSlottedBuildingCrystals(bldg.DAO.id,crystals);
		
		foreach(Crystal crystal in crystals){
			Slots[crystal.CrystalDAO.slot_pos].color=Colors[(int)crystal.Template.Color];
		}
	}
}
