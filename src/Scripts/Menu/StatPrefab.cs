using UnityEngine;
using System.Collections.Generic;

public class StatPrefab : MonoBehaviour 
{	
	public tk2dSprite[] StatIcons;
	public tk2dTextMesh StatLabel;
	public tk2dTextMesh StatAmount;
	public tk2dTextMesh StatIncrease;
	public tk2dTextMesh CrystalBuff;
	
	public Properties property;
	private float amountCurrent;
	
	
	
	private static List<StatPrefab> cachedStats = new List<StatPrefab>();
	/// <summary>
	/// Hands out the first pooled instance and removes it from the pool, or instantiates a new one
	/// from the active PrefabLibrary when the pool is empty.
	/// </summary>
	public static StatPrefab getFromCache()
	{
		if(cachedStats.Count >0)
		{
			StatPrefab retStat = cachedStats[0];
			cachedStats.Remove(retStat);

			return retStat;
		}else{
			return (StatPrefab)Object.Instantiate(PrefabLibrary.ActiveInstance.StatPrefab);
		}
	}
	
	public static void ClearCache()
	{
		cachedStats.Clear();			
	}
	
	public void UpdateCrystalBuff(float buffPercentage)
	{
		string newStr = "--";
		float newBuff = amountCurrent*buffPercentage;
		// Truncates to two decimals, then coarsens by size: 37.5 × 0.35 = 13.125 becomes 13.12,
		// then 13.1, shown as "+13.1". Above 50 it is rounded to a whole number. Zero or less
		// shows "--".
		newBuff = (int)(newBuff*100)/100f;
		if(newBuff>0)
		{
			if(newBuff>50)
			{
				newBuff=Mathf.Round(newBuff);
			}else if(newBuff>10){
				newBuff = (int)(newBuff*10)/10.0f;
			}
			newStr = "+"+ newBuff.ToString();
		}
		CrystalBuff.text = newStr;	
	}
	
	public void Setup(Properties prop, float amountCurrent, float amountNext =0, string add="")
	{
		property = prop;
		// Stored so UpdateCrystalBuff can scale it later.
		this.amountCurrent = amountCurrent;
		
		foreach(tk2dSprite icon in StatIcons)
		{
			icon.gameObject.SetActive(false);	
		}
		// Enum values start at 1 here, so prop must be between 1 and StatIcons.Length.
		StatIcons[(int)prop-1].gameObject.SetActive(true);
		StatLabel.text = StringDB.getPropertyString(prop);
		StatAmount.text = amountCurrent.ToString()+add;
		// The increase shows only when the next value is higher, and `add` is appended as a
		// suffix.
		if(amountNext >0 && amountNext - amountCurrent>0)
		{
			StatIncrease.text = "+"+(amountNext-amountCurrent).ToString()+add;
		}else{
			StatIncrease.text=string.Empty;
		}
	}
	void OnEnable()
	{

	}
	void OnDisable()
	{

	}
}
