/*
 * Drives one Toggle row that shows a building unit's cost, level and owner. SetLoading blanks the
 * row and blocks selection until SetInfo fills it in, and selection is allowed only for units the
 * player does not own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitInfoGUI : MonoBehaviour 
{
    public Text id;
    public Text cost;
    public Text level;
    public Text owner;
	public GameObject special;

    public Toggle toggle { get; private set; }
    public BuildingUnit linkedUnit { get; private set; }

    void Awake()
    {
        // Needs a Toggle on the same object; the row stays unselectable until data arrives.
        toggle = GetComponent<Toggle>();
        toggle.interactable = false;
    }

    public void SetLoading()
    {
        linkedUnit = null;
        toggle.isOn = false;
        toggle.interactable = false;
        cost.text = string.Empty;
        level.text = string.Empty;
        owner.text = "loading ...";
		special.SetActive(false);
    }

    public void SetInfo(BuildingUnit u)
    {
        // For the player's own units the toggle is switched off; the comparison in the else branch
        // is false there, so interactable ends false.
        if (u.owner != Main.Player.Username)
        {
            toggle.interactable = true;
        }
        else
        {
            toggle.isOn = false;
            toggle.interactable = u.owner != Main.Player.Username;
        }
        linkedUnit = u;
        cost.text = u.price.ToString();
        level.text = u.level.ToString();
        owner.text = u.OwnerName();
		// The special marker shows from level 5 upward.
		special.SetActive(u.level >= 5);
    }
}
