/*
 * When Tab is pressed, moves UI focus from the selected control to the control that Unity's
 * navigation places below it. Nothing happens if no selectable control has focus or nothing lies
 * below.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITabNavigation: MonoBehaviour
{
	EventSystem system;

	void Start() {
		// Cached once, so a later change of the current EventSystem is not followed.
		system = EventSystem.current;
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Tab))
		{
			if(system == null || system.currentSelectedGameObject == null)
				return;
			Selectable current = system.currentSelectedGameObject.GetComponent<Selectable>();
			if(current == null)
				return;
			Selectable next = current.FindSelectableOnDown();
			if(next != null)
			{
				system.SetSelectedGameObject(next.gameObject);
			}
		}
	}
}
