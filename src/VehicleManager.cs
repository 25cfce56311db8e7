/*
 * Spawns decorative vehicles onto a path graph it inherits from Path. A timer counts down only
 * while fewer than MaxVehicles are registered; it then instantiates a random prefab, parents it
 * here and hands it this path through Go. Vehicles are counted through Add and Remove, and each
 * one gets its DoUpdate call from FixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleManager : Path
{
    [SerializeField]
    List<GameObject> fabs = new List<GameObject>();

    [SerializeField]
    int MaxVehicles = 20;

    [SerializeField]
    float[] MinMaxWait = new float[] { 6.0f, 12 };

    List<Vehicle> vehicles = new List<Vehicle>();

    float spawnTimer;
      
    public void Start()
    {
        spawnTimer = Random.Range(MinMaxWait[0], MinMaxWait[1]);
        // Main.CarsOn switches the whole spawner on or off; OnSettingsChanged applies the same
        // rule later.
        gameObject.SetActive(Main.CarsOn);
    }

    public void Update()
    {
        if (vehicles.Count < MaxVehicles)
        {
            spawnTimer -= Time.deltaTime;

            if (spawnTimer <= 0)
            {
                SpawnVehicle();
            }
        }
    }

    public void FixedUpdate()
    {
        if (vehicles.Count > 0)
        {
            // YES this is deliberate ...it matters for how they dissapear.

            // so they go all the way off the screen.
            for (int i = vehicles.Count - 1; i >= 0; i--)
                vehicles[i].DoUpdate();
        }
    }

    public void OnSettingsChanged()
    {
        gameObject.SetActive(Main.CarsOn);
    }

    public void SpawnVehicle()
    {
        spawnTimer = Random.Range(MinMaxWait[0], MinMaxWait[1]);
        // Integer Random.Range excludes its upper bound, so f is always a valid index; fabs must
        // not be empty.
        int f = Random.Range(0, fabs.Count);
        GameObject go = GameObject.Instantiate(fabs[f]);

        Vehicle v = go.GetComponent<Vehicle>();
        v.gameObject.transform.parent = transform;
        v.Go(this);
    }

    public void Add(Vehicle v)
    {
        vehicles.Add(v);
    }

    public void Remove(Vehicle v)
    {
        vehicles.Remove(v);
    }

    public void FailedMake()
    {
        // Cuts a long wait to zero so the next Update retries at once; a wait of one second or
        // less is left to run out.
        if (spawnTimer > 1)
        {
            spawnTimer = 0;
        }
    }
}
