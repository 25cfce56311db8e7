/*
 * Keeps one persistent object that owns the player, restores saved display, quality and volume
 * settings at startup, and swaps town scenes additively over a shared overmap. Loading a town
 * first unloads any open Map scene, records the town, resolves its scene name through mapIds,
 * hides the overmap, loads the scene additively and then tells the GUI. Unloading reverses this:
 * it notifies the GUI, unloads the scene, clears the town, returns to the login screen when no
 * username is set, and shows the overmap again. A per-frame flag also records whether the UI has
 * already taken the pointer or a touch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;



public class Main : MonoBehaviour
{
    public const string FACEBOOK_APP_ID = "1090651054273980";
    public const string FACEBOOK_URL = "http://www.facebook.com/dialog/feed";

    /// <summary>
    /// Links a town id to the suffix of its scene name; the entries are kept in the serialized
    /// mapIds list.
    /// </summary>
    [Serializable]
    public class Mapping
    {
        public string townId;
        public string sceneId;
    }

    public static Main Instance { get; private set; }
    public static Player Player { get; private set; }
    public static string ActiveTownId { get; private set; }
    public static bool DecorOn { get; set; }
    public static bool CarsOn { get; set; }

    /// <summary>
    /// Acts as a latch: once true it stays true until LateUpdate clears it, so every later reader
    /// in the same frame gets the same answer. The mouse pointer is tested first, then only touches
    /// that began this frame.
    /// </summary>
    public static bool MouseInputConsumed
    {
        get
        {
            if (!Instance.mouseInputConsumed)
            {
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    Instance.mouseInputConsumed = true;
                }
                else                                                    // comprueba si cualquier dedo puede estar interactuando con la UI
                {
                    if (Input.touchCount > 0)
                    {
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            if (Input.GetTouch(i).phase == TouchPhase.Began)
                            {
                                if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                                {
                                    Instance.mouseInputConsumed = true;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            return Instance.mouseInputConsumed;
        }
        set
        {
            // Assigning false is ignored, so scripts can mark input as consumed but can never
            // release it; only LateUpdate resets it.
            if (value == true)
            {
                Instance.mouseInputConsumed = true;
            }
        }
    }

    public string CONNECT_VERSION = "000";
    public List<Mapping> mapIds = new List<Mapping>();
    public Overmap overmap;
    bool mouseInputConsumed;

    void Awake()
    {
        // Static users such as MouseInputConsumed read Instance, so they throw before Awake runs
        // or after OnDestroy clears it.
        Instance = this;
        DontDestroyOnLoad(gameObject);

        Player = new Player();
        // Both observers refresh the overmap's lock states, so overmap must be assigned before
        // either value changes.
        Player.DevPoints.RegisterValueChangeObserver(true, OnDevPointsChanged);
        Player.DevTR.RegisterValueChangeObserver(false, OnDevTRChanged);

        DecorOn = PlayerPrefs.GetInt("decor", 1) == 1;
        CarsOn = PlayerPrefs.GetInt("cars", 1) == 1;

        // On desktop, missing keys fall back to the current screen size and windowed mode.
        if (!Application.isMobilePlatform)
        {
            int w = PlayerPrefs.GetInt("res.w", Screen.width);
            int h = PlayerPrefs.GetInt("res.h", Screen.height);
            bool f = PlayerPrefs.GetInt("res.f", 0) == 1;
            Screen.SetResolution(w, h, f);
        }

        // Without a stored "qlt" the current quality level is kept; volume defaults to 1, full
        // volume.
        int qlt = PlayerPrefs.GetInt("qlt", QualitySettings.GetQualityLevel());
        QualitySettings.SetQualityLevel(qlt);

        AudioListener.volume = PlayerPrefs.GetFloat("vol", 1f);
    }

    void Start()
    {
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void LateUpdate()
    {
        // Runs after every Update, so each frame starts with the latch cleared.
        mouseInputConsumed = false;
    }

    void OnDevPointsChanged(float v)
    {
        overmap.UpdateLockStates();
    }

    void OnDevTRChanged(int v)
    {
        overmap.UpdateLockStates();
    }

    public void OnUserLogedIn()
    {
        // Clearing isNewReg before opening the profile means later logins do not open it again.
        if (Player.isNewReg)
        {
            Player.isNewReg = false;
            GameGUI.Instance.OpenProfile(2);

        }

        overmap.UpdateLockStates();
    }

    public void InvalidSessionDetected()
    {
        // With Username cleared, DoUnloadMap's login check also sees no user.
        Player.Username = null;
        GameGUI.Instance.ResetToLoginScreen();
        StartCoroutine(DoUnloadMap());
    }

    public void UnloadMap()
    {
        StartCoroutine(DoUnloadMap());
    }

    public void LoadMap(string townId)
    {
        StartCoroutine(DoLoadMap(townId));
    }

    /// <summary>
    /// Linear search; with duplicate townIds the first entry wins, matching GetSceneId.
    /// </summary>
    public bool MapExist(string townId)
    {
        for (int i = 0; i < mapIds.Count; i++)
        {
            if (mapIds[i].townId == townId)
            {
                return true;
            }
        }
        return false;
    }

    public string GetSceneId(string townId)
    {
        for (int i = 0; i < mapIds.Count; i++)
        {
            if (mapIds[i].townId == townId)
            {
                return mapIds[i].sceneId;
            }
        }
        // For an unmapped town, DoLoadMap builds the scene name from the prefix alone.
        return string.Empty;
    }

    /// <summary>
    /// For example, a townId mapped to sceneId "b" loads scene "map-b". The old map is unloaded
    /// first, so only one Map scene is open at a time; each wait polls once at the end of a frame.
    /// </summary>
    IEnumerator DoLoadMap(string townId)
    {
        //city is open, close it
        if (Map.Instance != null)
        {
            GameGUI.ShowLoad(true);
            AsyncOperation op0 = SceneManager.UnloadSceneAsync(Map.Instance.gameObject.scene.name);
            while (!op0.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Set before the load starts, so it already holds the new town while the scene loads.
        ActiveTownId = townId;
        string sceneName = "map-" + GetSceneId(townId);
        GameGUI.ShowLoad(true);
        overmap.gameObject.SetActive(false);

        AsyncOperation op1 = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        while (!op1.isDone)
        {
            yield return new WaitForEndOfFrame();
        }
        GameGUI.Instance.OnLoadMap(true);
    }

    IEnumerator DoUnloadMap()
    {

        // The GUI is told before the unload begins, while the scene still exists.
        GameGUI.Instance.OnLoadMap(false);

        if (Map.Instance != null)
        {
            GameGUI.ShowLoad(true);
            AsyncOperation op0 = SceneManager.UnloadSceneAsync(Map.Instance.gameObject.scene.name);
            while (!op0.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        // Cleared only after the unload has finished.
        ActiveTownId = string.Empty;

        //only go back to login screen if not logged in
        if (Player.Username == null)
        {
            GameGUI.Instance.ResetToLoginScreen();
        }

        // The overmap returns and the loading screen hides only once the map scene is gone.
        overmap.gameObject.SetActive(true);
        GameGUI.ShowLoad(false);
    }
}
