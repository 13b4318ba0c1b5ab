/*
 * Toggles a check mark when its tk2dUIItem is clicked and then raises OnCheck with itself; setting
 * IsChecked from code shows or hides CheckedGraphic without raising the event.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
public class CheckBox : MonoBehaviour
{
	public GameObject CheckedGraphic;
	public event Action<CheckBox> OnCheck;
	
	private tk2dUIItem CheckTrigger;
	public tk2dTextMesh CheckLabel;
	
	private bool isChecked;
	
	public bool IsChecked{
		get{return isChecked;}
		set{
			isChecked=value;
			CheckedGraphic.SetActive(isChecked);
		}
	}
	
	public void SetLabel(string tex){
		CheckLabel.text=tex;
	}
	
	void Awake ()
	{
		CheckTrigger=GetComponent<tk2dUIItem>();
	}
	
	/// <summary>
	/// The click handler is attached only while enabled, so a disabled box ignores clicks.
	/// </summary>
	private void OnEnable(){
		CheckTrigger.OnClick+=OnClicked;
	}
	
	private void OnDisable(){
		CheckTrigger.OnClick-=OnClicked;
	}
	
	
	void OnClicked(){
		IsChecked=!IsChecked;
		if (OnCheck != null) OnCheck(this);
		
	}
}
