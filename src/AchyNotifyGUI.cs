/*
 * Shows achievement popups under this RectTransform. Each popup lives 10 seconds and fades its
 * alpha over the last second. Popups that arrive while one is showing are queued and released 5
 * seconds apart.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class AchyNotifyGUI : MonoBehaviour
{
	class Achy
	{
		public CanvasGroup obj;
		public float timer;
	}

	public GameObject achyFab;

	RectTransform rt;

	void Awake() {
		rt = GetComponent<RectTransform>();
	}

	float addTimer;

	List<Achy> achies = new List<Achy>();
	Queue<int> toAdd = new Queue<int>();

	void Update() {
		if(toAdd.Count > 0) {
			addTimer -= Time.deltaTime;
			if(addTimer <= 0) {
				// At most one queued id is shown per frame; Add then resets addTimer to 5.
				Add(toAdd.Dequeue());
			}
		}

		if(achies.Count == 0)
			return;

		// Walking backwards keeps the indices valid while RemoveAt removes items.
		for(int i = achies.Count; --i >= 0; ) {
			Achy achy = achies[i];
			achy.timer -= Time.deltaTime;
			if(achy.timer <= 0) {
				Destroy(achies[i].obj.gameObject);
				achies.RemoveAt(i);
			} else if(achy.timer < 1f) {
				achy.obj.alpha = achy.timer;
			}
		}
	}

	public void Add(int id) {
		// An empty list skips the wait, so the first popup appears at once.
		if(achies.Count > 0 && addTimer > 0) {
			toAdd.Enqueue(id);
			return;
		}

		addTimer = 5f;

		Achy achy = new Achy();
		achy.timer = 10f;

		achy.obj = Instantiate(achyFab).GetComponent<CanvasGroup>();
		AchievementGUI gui = achy.obj.GetComponent<AchievementGUI>();
		gui.Init(id, this);
		gui.SetStatus(true);

		gui.transform.SetParent(rt, false);

		achies.Add(achy);
	}

	public void Tapped(GameObject go) {
		for(int i=0; i<achies.Count; i++) {
			if(achies[i].obj.gameObject == go) {
				// A tap cuts the remaining life to 1 second, so the fade starts now.
				if(achies[i].timer > 1) {
					achies[i].timer = 1;
				}
				break;
			}
		}
	}
}
