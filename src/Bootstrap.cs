/*
 * On load, replaces this scene with the mobile or the desktop main scene, chosen by platform.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{	
	void Awake()
	{
		if(Application.isMobilePlatform)
			SceneManager.LoadScene("main-mobile");
		else
			SceneManager.LoadScene("main-desktop");
	}
}
