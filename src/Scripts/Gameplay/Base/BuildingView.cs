using UnityEngine;

public class BuildingView : MonoBehaviour
{
	public Building Building { get; private set; }
	
	public BuildingMarker marker;
	private BuildingRangeVisual rangeMarker;
	private BuildingResourceGauge gauge;
	private BuildingShieldVisual shieldVisual;
	
	
	public void Initialize(Building building)
	{
		this.Building = building;
		gauge = gameObject.GetComponent<BuildingResourceGauge>();
		shieldVisual = gameObject.GetComponent<BuildingShieldVisual>();
		
		addMarker();
		
		if(building.Template.Range > 0)
		{
			if(shieldVisual != null)
			{
				shieldVisual.UpdateSize(building);
			}
			
			rangeMarker = Instantiate(PrefabLibrary.ActiveInstance.AttackRangeMarker)
				as BuildingRangeVisual;
				
			rangeMarker.transform.parent = gameObject.transform;
			rangeMarker.transform.localPosition = Vector3.zero;
			
			rangeMarker.UpdateSize(Building);
			ShowRangeMarker(false);
		}
	}
	
	
	public void ShowRangeMarker(bool value)
	{
		if(rangeMarker != null)
		{
			rangeMarker.SetVisible(value);
		}
		
		if(shieldVisual != null)
		{
			shieldVisual.SetVisible(value);
		}
	}
	
	
	void addMarker()
	{
		if(GuiMain.ActiveInstance.HomeMode == false)
		{
			return;
		}
		
		marker = Instantiate(PrefabLibrary.ActiveInstance.BuildingMarker) as BuildingMarker;
		
		marker.GetComponent<Follow3dObject>().target = gameObject;
		marker.transform.parent =  PrefabLibrary.ActiveInstance.ParentGuiWorld;
		UpdateStatus();
	}
	
	
	public void Kill()
	{
		Debug.Log("killing marker--");
		
		if(marker != null)
		{
			marker.Kill();
		}
		Destroy(gameObject);
	}
	
	
	public void UpdateStatus()
	{
		if(marker != null)
		{
			marker.UpdateStatus(Building);
		}
		
		if(gauge != null)
		{
			gauge.UpdateGauge(Building.DAO.fill_level / 
				(Building.Template.Capacity + Building.Template.Capacity * Building.GetCrystalBuffValue(Properties.ResourceCapacity)));
		}
		
		if(shieldVisual != null)
		{
			shieldVisual.UpdateSize(Building);
		}
		
		if(rangeMarker != null)
		{
			rangeMarker.UpdateSize(Building);
		}
	}
	
}
