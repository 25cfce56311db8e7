/*
 * Stores a building's size class and per-unit records. LoadData fills a slot for each backend
 * ParseObject whose unitId appears in unitIds, using that id's position in the list.
 * receivedUnitsData stays nonzero only when every slot is filled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Parse;

public class Building : MonoBehaviour
{
	public int unitCount;
	public string screenName;
	
	public enum Size
	{
		Tiny_2 = 0,
		Small_6 = 1,
		Medium_10 = 2,
		Big_16 = 3,
		Large_20 = 4
	}
	/// <summary>
	/// Indexed by the Size value; e.g. Big_16 (3) gives 16.
	/// </summary>
	public static readonly int[] Ranges = { 2, 6, 10, 16, 20 };
	public Size size = Size.Medium_10;
	
	public BuildingUnit[] units {get; private set;}
	
	public List<int> unitIds = new List<int>();
	public int receivedUnitsData {get; private set;}
	
	public GameObject marker {get; set;}
	
	void Awake()
	{
		// A slot index is an id's position in unitIds, so every unitIds position must fall below
		// unitCount.
		units = new BuildingUnit[unitCount];
		receivedUnitsData = 0;
		marker = null;
	}
	
	public void LoadData(IEnumerable<ParseObject> data)
	{
		for(int n=0; n<units.Length; n++)
			units[n] = null;
		
		receivedUnitsData = 0;
		if(data != null)
		{
			foreach(ParseObject objUnit in data)
			{
				int id = objUnit.Get<int>("unitId");
				int idx = unitIds.IndexOf(id);
				if(idx >= 0)
				{
					// A duplicate record overwrites its slot yet still raises the count.
					receivedUnitsData++;
					units[idx] = new BuildingUnit {
						building = this,
						id = id,
						level = objUnit.Get<int>("level"),
						price = objUnit.Get<int>("price"),
						owner = objUnit.Get<string>("owner"),
						ownerName = objUnit.Get<string>("ownerName")
					};
				}
			}
		}
		
		// mark loaded
		if(receivedUnitsData > 0)
		{
			foreach(BuildingUnit unit in units)
			{
				if(unit == null)
				{
					// Any empty slot resets the count to 0, so nonzero means complete.
					receivedUnitsData = 0;
					break;
				}
			}
		}
	}
	
	void OnMouseUpAsButton()
	{
		if(!Main.MouseInputConsumed)
			Map.Instance.SelectBuilding(this);
	}
	
	public float GetHeight()
	{
		Collider col = GetComponent<Collider>();
		if(col != null)
			return col.bounds.center.y + col.bounds.extents.y + 5;
		else
			return 0;
	}
}

public class BuildingUnit
{
	public Building building;
	public int id;
	public int level;
	public int price;
	public string owner;
	public string ownerName;
	
	public string OwnerName() {
		// A null or empty ownerName falls back to a fixed display name.
		return string.IsNullOrEmpty(ownerName) ? "Bitopia" : ownerName;
	}
}
