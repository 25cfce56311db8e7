/*
 * Drives one town icon: its locked state, the lock icon that shows that state, and a marker that
 * blinks on unlocked towns. Clicks are routed to the Overmap. isLocked starts true, so a town
 * stays closed until CheckLockStatus runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class OvermapTown : MonoBehaviour
{
    public string townId = string.Empty;
    public int unlockPoints;
    public int unlockTokens;

    public bool isLocked = true;
    public GameObject lockIcon;
    public GameObject markerIcon;

    float timer;

    void Awake()
    {
        this.GetComponent<Button>().onClick.AddListener(() => Main.Instance.overmap.OnClick(this));
        this.markerIcon.SetActive(false);
        this.lockIcon.SetActive(true);
    }

    public void CheckLockStatus()
    {
        // Locked when no user is logged in, or when the player's DevPoints or DevTR fall below
        // this town's thresholds. A town whose map does not exist also stays locked.
        isLocked = string.IsNullOrEmpty(Main.Player.Username)
            || Main.Player.DevPoints.Value < unlockPoints
            || Main.Player.DevTR.Value < unlockTokens;

        // make sure this map exist and has been implemented yet.
        if (!isLocked && !Main.Instance.MapExist(townId))
            isLocked = true;

        lockIcon.SetActive(isLocked);
        markerIcon.SetActive(false);

        if (!isLocked)
        {
            timer = Random.Range(3f, 10f);
        }
    }

    void Update()
    {
        if (isLocked)
            return;

        timer -= Time.deltaTime;
        // Marker cycle: hidden for a random 3 to 10 seconds, then shown for 1.5 seconds.
        if (timer <= 0)
        {
            if (markerIcon.activeSelf)
            {
                markerIcon.SetActive(false);
                timer = Random.Range(3f, 10f);
            }
            else
            {
                markerIcon.SetActive(true);
                timer = 1.5f;
            }
        }
    }
}
