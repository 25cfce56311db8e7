/*
 * Root of a town scene. Gives the GUI its way into the town: picking a building (its units are
 * loaded through Net before the building panel shows them), search markers above the buildings
 * holding found units, and the decor and vehicles following the settings. The building panel closes
 * with the town.
 */
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour
{
    public static Map Instance { get; private set; }

    [SerializeField]
    GameObject markerFab;
    [SerializeField]
    GameObject[] decor;
    [SerializeField]
    VehicleManager vehicleManager;

    Building[] buildings;

    void Awake()
    {
        Instance = this;
        buildings = GetComponentsInChildren<Building>();
        OnSettingsChanged();
    }

    void Start()
    {
        GameGUI.ShowLoad(false);
    }

    void OnDestroy()
    {
        Instance = null;
        if (GameGUI.Instance != null)
            GameGUI.Instance.HideBuildingPanel();
    }

    public void SelectBuilding(Building b)
    {
        if (b == null)
        {
            GameGUI.Instance.HideBuildingPanel();
            return;
        }
        GameGUI.Instance.ShowBuildingPanel(null);
        StartCoroutine(Net.Instance.LoadBuildingUnits(b, () => GameGUI.Instance.ShowBuildingPanel(b)));
    }

    public void ShowMarkers(List<Net.SearchResult> results)
    {
        RemoveAllMarkers();
        foreach (Building b in buildings)
        {
            if (results.Exists(r => b.unitIds.Contains(r.unitId)))
            {
                b.marker = Instantiate(markerFab);
                b.marker.transform.SetParent(transform, false);
                b.marker.transform.position = new Vector3(b.transform.position.x, b.GetHeight(), b.transform.position.z);
            }
        }
    }

    public void RemoveAllMarkers()
    {
        foreach (Building b in buildings)
        {
            if (b.marker != null)
            {
                Destroy(b.marker);
                b.marker = null;
            }
        }
    }

    public void OnSettingsChanged()
    {
        foreach (GameObject d in decor)
        {
            d.SetActive(Main.DecorOn);
        }
        vehicleManager.OnSettingsChanged();
    }
}
