/*
 * Fills an achievement row with strings looked up from id offsets. Tints its two images grey when
 * locked or yellow when unlocked. Forwards taps to an optional notifier.
 */
using UnityEngine;
using UnityEngine.UI;


public class AchievementGUI : MonoBehaviour
{
	static readonly Color NormalColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
	static readonly Color UnlockColor = new Color(1.0f, 1.0f, 0.5f, 1.0f);

	[SerializeField]
	Text text1, text2;
	[SerializeField]
	Image img1, img2;

	AchyNotifyGUI noti;

	public void Init(int id, AchyNotifyGUI noti = null) {
		this.noti = noti;

		// E.g. id 3 reads strings 1004 and 1104.
		text1.text = Strings.Get(1001 + id);
		text2.text = Strings.Get(1101 + id);

		SetStatus(false);
	}

	public void SetStatus(bool unlocked) {
		Color c = unlocked ? UnlockColor : NormalColor;
		img1.color = c;
		img2.color = c;
	}

	public void Tap() {
		if(noti != null)
			noti.Tapped(gameObject);
	}
}
