/*
 * A single persistent Unity UI controller that keeps every screen of the game in one object. It
 * shows one named child panel at a time, checks form input for login, registration, profile,
 * password, support and verification, and then starts the matching Net coroutine. Results come
 * back through callbacks such as UpdateTransactions, OnSearchCompleted and OnTransactComplete, and
 * Main.Player observers keep the counters current. Awake must run before anything else because it
 * builds the panel dictionary and the tutorial state that ShowPanel and CheckShowTutorStep read.
 * Update drives three countdowns: email-verification polling, the resend-code lockout, and
 * transaction polling.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;
using ixbeVan.Observable;
using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// The static helpers (ShowMessage, ShowPanel, HideActivePanel and others) reach their fields
/// through Instance, so they act on whichever object ran Awake last, and they fail once OnDestroy
/// has cleared Instance.
/// </summary>
public class GameGUI : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField]
    private GameObject overmap;
    [SerializeField]
    private GameObject messagePanel;
    [SerializeField]
    private GameObject loadPanel;
    [SerializeField]
    private AchyNotifyGUI achyNotify;
    [SerializeField]
    private GameObject commonPanel;
    [SerializeField]
	private GameObject mobileControls;

	[Header("Player & Common Panel")]
	[SerializeField]
	private GameObject dropMenu;
	[SerializeField]
    private GameObject notifyMenu;
    [SerializeField]
    private GameObject notifyButton;
    [SerializeField]
    private GameObject playerPanel;
    [SerializeField]
    private RectTransform playerInfoPanel;
    [SerializeField]
    private RectTransform transactionsInfoPanel;
    [SerializeField]
    private RectTransform transactionsContainer;
    [SerializeField]
    private GameObject transactionsLoading;
    [SerializeField]
    private GameObject transactionsDateFab;
    [SerializeField]
    private GameObject transactionsTextFab;
    /// <summary>
    /// Opened in the browser by OpenTerms.
    /// </summary>
    private const string termsURL = "http://www.citygame.example/terms";
	[SerializeField]
    private Text regalsText;
    [SerializeField]
    private Text tokensText;
    [SerializeField]
    private Text devpointsText;
    [SerializeField]
    private Text unitsText;
    [SerializeField]
    private Text valueText;
	[SerializeField]
    private Text filterText;
    [SerializeField]
    private Text filterIcon;
    [SerializeField]
    private GameObject filterMenu;
	[SerializeField]
    private GameObject totalsWait;
    [SerializeField]
    private GameObject achyFx;
    [SerializeField]
    private GameObject settingsShown;
    [SerializeField]
    private GameObject exitButton;
    /// <summary>
    /// Index 0 is the filter icon text while no search is running, and index 1 is the text while a
    /// search is running. SetFilter and OnSearchCompleted switch between them.
    /// </summary>
    private string[] filterIcons = new string[]{ "\uf10c", "\uf110" };

    [Header("Message Panel")]
    [SerializeField]
    private Text message;
    [SerializeField]
    private Button msgButton1;

    [Header("Login Panel")]
    [SerializeField]
    private GameObject loginPanel;
    [SerializeField]
    private InputField loginNm;
    [SerializeField]
    private InputField loginPw;
    private const string recoverLoginURL = "http://www.citygame.example/recover";
    [SerializeField]
    private Toggle rememberMeToggle;

    [Header("Register Panel")]
    [SerializeField]
    private InputField regNm;
    [SerializeField]
    private InputField regPw;
    [SerializeField]
    private InputField regEmail;
    [SerializeField]
    private InputField regScreen;
    [SerializeField]
    private Button regButton;

    [Header("Support Panel")]
    [SerializeField]
    private InputField supportEmail;
    [SerializeField]
    private InputField supportMessage;

    [Header("Profile Panel")]
    [SerializeField]
    private InputField pUsername;
    [SerializeField]
    private InputField pScreenName;
    [SerializeField]
    private InputField pEmail;
    /// <summary>
    /// Two markers for the email field: index 0 shows when the email is verified and index 1 when
    /// it is not. CheckNotify hides both when the player has no email.
    /// </summary>
    [SerializeField]
    private GameObject[] pValidEmail = new GameObject[2];
    [SerializeField]
    private InputField pPhone;
    /// <summary>
    /// Same two-marker layout as pValidEmail, driven by the phone number and its verified flag.
    /// </summary>
    [SerializeField]
    private GameObject[] pValidPhone = new GameObject[2];
    [SerializeField]
    private InputField pWallet;
    [SerializeField]
    private InputField passNew;
    [SerializeField]
    private CountryDropdown countryDrop;
    [SerializeField]
    private Toggle pNotifyBuy;
    [SerializeField]
    private Toggle pNotifySale;
    [SerializeField]
    private Toggle pNotifyBuySMS;
    [SerializeField]
    private Toggle pNotifySaleSMS;
    [SerializeField]
    private Toggle pReinvest;
    [SerializeField]
    private GameObject payoutPanel;
    [SerializeField]
    private GameObject[] payoutPanels;
    [SerializeField]
    private Dropdown payoutDropdown;
    [SerializeField]
    private InputField paypalAddress;

    [Header("Verify Panel")]
    [SerializeField]
    private InputField cPhone;
    [SerializeField]
    private InputField cPhoneCode;
    [SerializeField]
    private Button cResendPhoneCode;
    [SerializeField]
    private Text cPhoneTimer;
    [SerializeField]
    private InputField cEmail;
    [SerializeField]
    private InputField cEmailCode;
    [SerializeField]
    private Button cResendEmailCode;
    [SerializeField]
    private Text cEmailTimer;
    /// <summary>
    /// Seconds left before both resend buttons are enabled again. Update lowers it every frame and
    /// OnTimerValueChange redraws the buttons. The starting value of 1 makes the countdown end
    /// about a second after start.
    /// </summary>
    public ObservableProperty<float> buttonTimer = new ObservableProperty<float>(1);
    /// <summary>
    /// Lockout of 300 seconds (five minutes), set by both resend methods and by
    /// OnAfterProfileUpdate when verification is needed.
    /// </summary>
    private const float RESEND_BUTTON_TIMEOUT = 300;

    [Header("Building Panel")]
    [SerializeField]
    private GameObject buildingPanel;
	[SerializeField]
	private GameObject unitInfoFab;
    [SerializeField]
	private Transform unitInfoContainer;
    [SerializeField]
    private Scrollbar unitInfoScrollbar;
	[SerializeField]
	private GameObject unitInfoListView;
    [SerializeField]
	private GameObject unitInfoLoadView;
	[SerializeField]
	private GameObject unitInfoErrorView;
    [SerializeField]
	private GameObject unitInfoBottomView;
	[SerializeField]
    private Button unitsBuyButton;
	[SerializeField]
	private Text unitsTotalPrice;
	/// <summary>
	/// Maps the name of each direct child to its GameObject. It is filled once in
	/// ResetToLoginScreen and is the lookup table for ShowPanel, so it stays null until that method
	/// has run.
	/// </summary>
	private Dictionary<string, GameObject> panels;
    /// <summary>
    /// A fixed set of 30 rows built once. ShowBuildingPanel loops only over these rows, so a
    /// building unit at index 30 or above gets no row.
    /// </summary>
    private UnitInfoGUI[] unitInfoButtons;
    /// <summary>
    /// Runs once through OnMessageButton. ShowMessage replaces it and HideMessage clears it.
    /// </summary>
    private Action msgCallback;
    /// <summary>
    /// The one panel opened through ShowPanel. While it is set, the map object is hidden, and
    /// HideActivePanel shows the map again.
    /// </summary>
    private GameObject activePanel;

    [Header("Transaction Panel")]
    [SerializeField]
    private GameObject transactPanel;
    [SerializeField]
    private GameObject transactMsg1Panel;
    [SerializeField]
    private GameObject transactMsg2Panel;
    [SerializeField]
    private Text transactMsg;

    [Header("Achievements Panel")]
    [SerializeField]
    private Transform achyContainer;
	[SerializeField]
	private GameObject achyEntryFab;
	private List<AchievementGUI> achyUIs;
    /// <summary>
    /// The number of achievement entries built, and the number of ';'-separated slots read from the
    /// achievements data.
    /// </summary>
    private const int MaxAchy = 22;

    [Header("Settings Panel")]
	[SerializeField]
	private Dropdown qltDropdown;
	[SerializeField]
	private Dropdown resDropdown;
	[SerializeField]
    private Toggle decorToggle;
    [SerializeField]
    private Toggle carsToggle;
    [SerializeField]
    private Toggle fsToggle;
    [SerializeField]
    private Slider volSlider;

    [Header("Shop Panel")]
    [SerializeField]
    private Toggle[] shopPayType;
    [SerializeField]
    private Toggle[] shopAmount;
    [SerializeField]
    private GameObject[] shopPayTypePanel;
    [SerializeField]
    private GameObject loadingZar;
    [SerializeField]
    private Text zarValue;

    [Header("Tutorials")]
    [SerializeField]
    private GameObject tutorMainPanel;
    [SerializeField]
    private GameObject[] tutorPanels;

    /// <summary>
    /// True when verification was started by a profile update. The AfterVerify methods then
    /// continue the check chain instead of going back to profile page 2.
    /// </summary>
    private bool mustPopVerify;
    /// <summary>
    /// While true, Update polls the server for email verification, using checkTimer as the
    /// countdown.
    /// </summary>
    private bool autoCheckEmailVerify;
    private float checkTimer;
    /// <summary>
    /// Set while a unit search is running. It lets OnSearchCompleted drop results that arrive after
    /// the filter was reset.
    /// </summary>
    private bool filterSearching;
    private Coroutine co;
    /// <summary>
    /// Slot 0 holds the player-info slide tween and slot 1 the transaction-stats slide tween. Each
    /// slot is cleared when its tween completes or is killed.
    /// </summary>
    private DG.Tweening.Tween[] tweens = new DG.Tweening.Tween[2];
    /// <summary>
    /// Maps each index of the resolution dropdown to an index in Screen.resolutions. Only
    /// resolutions of at least 1024x768 are included. It is built on the first ShowSettings call.
    /// </summary>
    private List<int> resolutionIds;
    /// <summary>
    /// Turns on transaction polling. It is cleared while a request is running and set again by
    /// UpdateTransactions, so only one request is running at a time.
    /// </summary>
    private bool getTransactions = false;
    private float transactionsTimer;
    private readonly float transactionsTimerTimeout = 60;
    /// <summary>
    /// Rows created for transactions, oldest first. Each transaction adds two rows (date and text),
    /// so the cap of 20 keeps about ten transactions.
    /// </summary>
    private List<GameObject> addedTransactionObject = new List<GameObject>();
    private readonly int addedTransactionObjectMax = 20;
    /// <summary>
    /// One flag per tutorial panel: 1 means seen. It is stored in PlayerPrefs "tutor" as a string
    /// of digits.
    /// </summary>
    private int[] tutor = new int[0];
    /// <summary>
    /// Index of the first unseen tutorial panel. It equals tutorPanels.Length when every panel has
    /// been seen.
    /// </summary>
    private int tutorStep = 0;
    private bool showTutor = true;
    /// <summary>
    /// Set during OpenProfile so that the toggle and dropdown change events fired while fields are
    /// filled in do not run UpdatePayoutPanels.
    /// </summary>
    private bool openingProfile;

    public static GameGUI Instance { get; private set; }
    /// <summary>
    /// Exchange rate used by the shop. The value 0 means it has not been fetched yet: OpenShop
    /// requests it and BuyRegalsOptChange shows a loading indicator instead.
    /// </summary>
    public float ZarUsd { get; set; }

	private void Awake()
    {
        Instance = this;
        ZarUsd = 0;

        // The tutor array is sized to the tutorial panels, and every tutorial panel starts hidden.
        tutorMainPanel.SetActive(false);
        tutor = new int[tutorPanels.Length];
        for (int i=0; i<tutorPanels.Length; i++) {
            tutor[i] = 0;
            tutorPanels[i].SetActive(false);
        }

        getTransactions = false;
        overmap.SetActive(true);
        commonPanel.SetActive(true);
        // The settings entry and the exit button are hidden on mobile platforms.
        settingsShown.SetActive(!Application.isMobilePlatform);
        exitButton.SetActive(!Application.isMobilePlatform);
        // quick=true moves both side panels off screen at once, with no tween. Instance was set
        // just above, so these calls reach this object.
        Instance.ShowPlayerInfo(false, true);
		Instance.ShowTransactionStats(false, true);

		// Keeps this object alive across scene loads, so Instance and the panel state persist
		// while maps are loaded and unloaded.
		DontDestroyOnLoad(gameObject);

        // Must run before any ShowPanel call, because it builds the panels dictionary and then
        // opens "Login".
        ResetToLoginScreen();

        // A saved string is used only if its length matches the number of tutorial panels.
        // Otherwise every flag stays 0 and showTutor stays true. showTutor ends true only if at
        // least one character is '1'. Example with three panels: "110" gives tutor {1,1,0},
        // showTutor true, and tutorStep 2.
        string ts = PlayerPrefs.GetString("tutor", null);
        if (ts != null && ts.Length == tutor.Length) {
            showTutor = false;
            for (int i=0; i<tutor.Length; i++) {
                if (ts[i]=='1') {
                    tutor[i] = 1;
                    showTutor = true;
                } else {
                    tutor[i] = 0;
                }
            }
        }

        // Moves past panels already seen. If every flag is 1, tutorStep ends equal to the panel
        // count, and CheckShowTutorStep then turns the tutorial off.
        tutorStep = 0;
        while (tutorStep < tutorPanels.Length) {
            if (tutor[tutorStep]==0) {
                break;
            }
            tutorStep++;
        }
    }

    private void Start()
    {
        // Regals and tokens share one handler, which re-reads both values, so a change to either
        // refreshes both labels.
        Main.Player.Regals.RegisterValueChangeObserver(true, OnPlayerRegalsChange);
        Main.Player.Tokens.RegisterValueChangeObserver(true, OnPlayerRegalsChange);
        Main.Player.DevPoints.RegisterValueChangeObserver(true, OnDevPointsChanged);
        Main.Player.UnitsOwned.RegisterValueChangeObserver(true, OnUnitsChanged);
        Main.Player.TotalValue.RegisterValueChangeObserver(true, OnUnitsChanged);
        buttonTimer.RegisterValueChangeObserver(true, OnTimerValueChange);

        // Fills the login fields from PlayerPrefs, which Login writes when it runs.
        loginNm.text = PlayerPrefs.GetString("user.nm", string.Empty);
        loginPw.text = PlayerPrefs.GetString("user.pw", string.Empty);

        // The connection starts only after the observers are registered, so values pushed during
        // connect are shown.
        StartCoroutine(Net.Instance.Connect());
    }

    private void OnDestroy()
    {
        Instance = null;
        // Kills any running slide tweens so they do not keep moving this object's panels after it
        // is destroyed.
        for (int i = 0; i < tweens.Length; i++) {
            if (tweens[i] != null) {
                tweens[i].Kill();
                tweens[i] = null;
            }
        }
    }

	void Update()
    {
        if (autoCheckEmailVerify) {
            checkTimer -= Time.deltaTime;
            if (checkTimer <= 0) {
                // Polls every 5 seconds. ShowVerifyEmail sets checkTimer to 1, so the first check
                // runs about a second after the panel opens.
                checkTimer = 5; //Recheck every 5 seconds
                StartCoroutine(Net.Instance.CheckEmailVerified(OnEmailCheckVerified));
            }
        }

        // The value can step just below zero, for example 0.01 - 0.016 = -0.006.
        // OnTimerValueChange treats any value <= 0 as finished.
        if (buttonTimer.Value > 0) {
            buttonTimer.Value -= Time.deltaTime;
        }

        if (getTransactions) {
            transactionsTimer -= Time.deltaTime;
            if (transactionsTimer < 0) {
                // The flag is cleared before the request, so no second request starts while this
                // one runs. Polling starts again only when UpdateTransactions is called.
                getTransactions = false;
                transactionsTimer = transactionsTimerTimeout;
                StartCoroutine(Net.Instance.GetLastTransactions(UpdateTransactions));
            }
        }

        // Escape closes the building panel through the map's selection, not by hiding the panel
        // directly.
        if (Input.GetKeyDown(KeyCode.Escape) && buildingPanel.activeSelf) {
            DeselectBuilding();
            return;
        }
    }

    /// <summary>
    /// Each result row needs at least four entries. Entry 0 is the date row, and entries 1 to 3
    /// fill format string 37, or string 38 when entry 2 is not empty (entry 2 is then also
    /// included).
    /// </summary>
    private void UpdateTransactions(List<string[]> results) {
        // Polling is set up again before the empty check, so an empty or null reply still
        // schedules the next request in 60 seconds.
        getTransactions = true;
        transactionsTimer = transactionsTimerTimeout;

        if (results == null || results.Count ==0) {
            return;
        }
        // The loading indicator goes away only once at least one transaction has arrived.
        transactionsLoading.SetActive(false);
        foreach (string[] tr in results) {
            string text = string.Empty;
            if (string.IsNullOrEmpty(tr[2])) {
                text = string.Format(Strings.Get(37), tr[1], tr[3]);
            } else {
                text = string.Format(Strings.Get(38), tr[1], tr[2], tr[3]);
            }
            // Each new row is added after the existing children, so the newest transactions appear
            // at the bottom and the oldest sit at the front of the list.
            GameObject go = Instantiate(transactionsDateFab);
            go.GetComponent<Text>().text = tr[0];
            go.transform.SetParent(transactionsContainer, false);
            addedTransactionObject.Add(go);

            go = Instantiate(transactionsTextFab);
            go.GetComponent<Text>().text = text;
            go.transform.SetParent(transactionsContainer, false);
            addedTransactionObject.Add(go);
        }

        // Removes the oldest rows over the cap. Example: 18 rows plus 3 results makes 24 rows, so
        // countToRemove is 4 and the first 4 rows (two transactions) are destroyed.
        if (addedTransactionObject.Count > addedTransactionObjectMax) {
            int countToRemove = addedTransactionObject.Count - addedTransactionObjectMax;
            for (int i = 0; i < countToRemove; i++) {
                Destroy(addedTransactionObject[i]);
            }
            addedTransactionObject.RemoveRange(0, countToRemove);
        }
    }

    #region ZOOM ROTATE

    /// <summary>
    /// Turns the button direction into +1 or -1 for CameraController. CamZoomR and CamRotateR pass
    /// 0 instead. Each call does nothing when no camera controller exists.
    /// </summary>
    public void CamZoom(bool zoomIn)
	{
		if (CameraController.Instance != null) {
			CameraController.Instance.CamZoom(zoomIn ? 1 : -1);
		}
	}

	public void CamRotate(bool left)
	{
		if (CameraController.Instance != null) {
			CameraController.Instance.CamRotate(left ? 1 : -1);
		}
	}

	public void CamZoomR()
	{
		if (CameraController.Instance != null) {
			CameraController.Instance.CamZoom(0);
		}
	}

	public void CamRotateR()
	{
		if (CameraController.Instance != null) {
			CameraController.Instance.CamRotate(0);
		}
	}

	#endregion

	#region GUI

	/// <summary>
	/// The filter bar and mobile controls are visible only while a map is loaded. Tutorial steps
	/// above 8 need a map, so this is checked again once a map loads.
	/// </summary>
	public void OnLoadMap(bool didLoad)
	{
        filterText.transform.parent.gameObject.SetActive(didLoad);
		mobileControls.SetActive(didLoad);
        if (didLoad) {
            CheckShowTutorStep();
        }
	}

	public static void ShowLoad(bool show) {
		Instance.loadPanel.SetActive(show);
	}

	/// <summary>
	/// A null message hides the panel instead. A new call replaces any waiting callback, which is
	/// then never run. The first child of the button holds the label Text.
	/// </summary>
	public static void ShowMessage(string msg, string button1 = null, Action callback = null){
        if (msg == null) {
            HideMessage();
            return;
        }

        Instance.messagePanel.SetActive(true);
        Instance.message.text = msg;
        Instance.msgCallback = callback;

        // With no button label the button is hidden, so the callback has no button to trigger it.
        if(!string.IsNullOrEmpty(button1)) {
			Instance.msgButton1.gameObject.SetActive(true);
            Instance.msgButton1.transform.GetChild(0).GetComponent<Text>().text = button1;
		}else{
			Instance.msgButton1.gameObject.SetActive(false);
		}
    }

    public static void HideMessage(){
        Instance.messagePanel.SetActive(false);
        Instance.msgCallback = null;
    }

    /// <summary>
    /// Hides the map and the previous panel before showing the new one. An unknown name only logs
    /// an error and leaves the current panel as it is.
    /// </summary>
    public static void ShowPanel(string panelName){
        GameObject panel;
        if(Instance.panels.TryGetValue(panelName, out panel)){
            if(Map.Instance!=null)
                Map.Instance.gameObject.SetActive(false);
            if(Instance.activePanel!=null)
                Instance.activePanel.SetActive(false);
            Instance.activePanel = panel;
            panel.SetActive(true);
        }else{
            Debug.LogErrorFormat("Could not find panel: {0}", panelName);
        }
    }

    /// <summary>
    /// Does nothing if no panel is open, so the map is shown again only when a panel is actually
    /// closed.
    /// </summary>
    public static void HideActivePanel(){
        if (Instance.activePanel != null) {
			if(Map.Instance!=null)
                Map.Instance.gameObject.SetActive(true);
            Instance.activePanel.SetActive(false);
            Instance.activePanel = null;
        }
    }

    #endregion

    /// <summary>
    /// Snaps both side panels into view, then slides them out over one second as a short reveal. It
    /// also turns on transaction polling, which fires as soon as transactionsTimer is below zero.
    /// </summary>
    public static void OnUserLogin(){
        Instance.getTransactions = true;
        Instance.ShowPlayerInfo (true, true);
		Instance.ShowTransactionStats (true, true);
        Instance.ShowPlayerInfo(false);
        Instance.ShowTransactionStats(false);
        Instance.CheckShowTutorStep();
    }

	#region UI_EVENTS

	/// <summary>
	/// Non-static wrappers, because Unity UI events can target only instance methods.
	/// </summary>
	public void Show(string panelName)
	{
        ShowPanel(panelName);
    }

    public void HideActive()
    {
		HideActivePanel();
    }

    public void ResetToLoginScreen()
    {
        // On the first call the dictionary is built from the direct children. Children whose name
        // contains "[x]" are skipped and left as they are. For a duplicate name the first child is
        // kept. Later calls only hide the children already registered.
        if (panels == null) {
            panels = new Dictionary<string, GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform t = transform.GetChild(i);
                if(t.name.Contains("[x]")) continue;
                t.gameObject.SetActive(false);
                if (!panels.ContainsKey(t.name)) {
                    panels.Add(t.name, t.gameObject);
                }
            }
        } else {
            foreach (GameObject go in panels.Values) {
                go.SetActive(false);
            }
        }

        dropMenu.SetActive(false);
        notifyMenu.SetActive(false);
        notifyButton.SetActive(false);
        filterMenu.SetActive(false);
        filterText.transform.parent.gameObject.SetActive(false);
		totalsWait.SetActive(false);
        achyFx.SetActive(false);
		// Filter -2 clears search state and markers. If no map is loaded it returns early and only
		// closes the filter menu.
		SetFilter(-2);

        messagePanel.SetActive(false);
        playerPanel.SetActive(false);
        unitInfoListView.SetActive(false);
        unitInfoLoadView.SetActive(false);
        unitInfoErrorView.SetActive(false);

        // The 30 rows are created once. Each row's toggle calls OnSelectUnitChanged, so any change
        // to a check mark recomputes the total price.
        if (unitInfoButtons == null)
        {
            unitInfoButtons = new UnitInfoGUI[30];
            for (int i = 0; i < 30; i++)
            {
                GameObject cgo = Instantiate(unitInfoFab);
			    UnitInfoGUI uig = cgo.GetComponent<UnitInfoGUI>();
                unitInfoButtons[i] = uig;
                uig.id.text = (i + 1).ToString();
                cgo.name = "UnitInfo-" + (i + 1).ToString();
			    cgo.transform.SetParent(unitInfoContainer, false);
			    Toggle tog = cgo.GetComponent<Toggle>();
				tog.onValueChanged.AddListener(OnSelectUnitChanged);
                uig.SetLoading();
            }
        }

        transactPanel.SetActive(false);
        transactMsg1Panel.SetActive(false);
        transactMsg2Panel.SetActive(false);

        loadPanel.SetActive(false);

        // Stops transaction polling until the next OnUserLogin.
        getTransactions = false;

        ShowPanel("Login");
    }

	public void Exit()
    {
        dropMenu.SetActive(false);
        Application.Quit();
    }

    /// <summary>
    /// Stops co if a coroutine is stored there, then runs the server logout.
    /// </summary>
    public void Logout()
    {
        if (co != null) {
            StopCoroutine(co);
        }
        dropMenu.SetActive(false);
        StartCoroutine(Net.Instance.Logout());
    }

    public void BackToMap()
    {
        dropMenu.SetActive(false);
        Main.Instance.UnloadMap();
    }

    public void ShowDropMenu(bool show) {
		dropMenu.SetActive(show);
	}

    public void ShowNotifyMenu(bool show) {
        notifyMenu.SetActive(show);
    }

    /// <summary>
    /// The first child of notifyMenu holds the email row at index 0 and the phone row at index 1.
    /// The notify button shows while either verification is pending.
    /// </summary>
    public void CheckNotify() {
        notifyMenu.transform.GetChild(0).GetChild(0).gameObject.SetActive(Main.Player.MustVerifyEmail);
        notifyMenu.transform.GetChild(0).GetChild(1).gameObject.SetActive(Main.Player.MustVerifyPhone);
        notifyButton.SetActive(Main.Player.MustVerifyEmail || Main.Player.MustVerifyPhone);

        if (string.IsNullOrEmpty(Main.Player.Email)) {
            pValidEmail[0].SetActive(false);
            pValidEmail[1].SetActive(false);
        } else {
            pValidEmail[0].SetActive(Main.Player.EmailVerified);
            pValidEmail[1].SetActive(!Main.Player.EmailVerified);
        }

        if (string.IsNullOrEmpty(Main.Player.Phone)) {
            pValidPhone[0].SetActive(false);
            pValidPhone[1].SetActive(false);
        } else {
            pValidPhone[0].SetActive(Main.Player.PhoneVerified);
            pValidPhone[1].SetActive(!Main.Player.PhoneVerified);
        }
    }

    /// <summary>
    /// Both fields are trimmed first. The email must have at least 3 characters and contain '@',
    /// and the message must have at least 5 characters, before the request is sent.
    /// </summary>
    public void SendSupportMessage()
    {
        string email = supportEmail.text.Trim();
        string supportMsg = supportMessage.text.Trim();

        if(email.Length < 3 || !email.Contains("@"))
        {
            ShowMessage(Strings.Get(4), Strings.Get(Strings._OK));
            return;
        }

        if(supportMsg.Length < 5)
        {
            ShowMessage(Strings.Get(34), Strings.Get(Strings._OK));
            return;
        }

        StartCoroutine(Net.Instance.SupportRequest(email, supportMsg));
    }

    public void OpenTerms()
    {
        Application.OpenURL(termsURL);
    }

	public void RecoverLogin()
    {
        Application.OpenURL(recoverLoginURL);
    }

	/// <summary>
	/// The register button can be pressed only while the terms toggle is on.
	/// </summary>
	public void OnTermsToggle(bool value)
	{
        regButton.interactable = value;
    }

	/// <summary>
	/// The button index is not used. The panel is hidden before the callback runs, and the callback
	/// is cleared afterwards, so it runs at most once.
	/// </summary>
	public void OnMessageButton(int i) {
        messagePanel.SetActive(false);
        if (msgCallback != null) {
            msgCallback();
            msgCallback = null;
        }
    }

	public void Login()
    {
        string userNm = loginNm.text;
        string userPw = loginPw.text;

        // Prefs are written before the input is checked, so a rejected attempt still updates the
        // remembered username. The password pref is set to empty in both branches.
        if (rememberMeToggle.isOn) {
            PlayerPrefs.SetString("user.nm", userNm);
            PlayerPrefs.SetString("user.pw", string.Empty);
        } else {
            PlayerPrefs.SetString("user.nm", string.Empty);
            PlayerPrefs.SetString("user.pw", string.Empty);
        }

        // The username needs at least 3 characters and the password at least 5, matching the
        // limits used in Register and QuickCheckPassword.
        if (userNm.Length < 3) {
            ShowMessage(Strings.Get(6), Strings.Get(Strings._OK));
            return;
        }
        if (userPw.Length < 5) {
            ShowMessage(Strings.Get(5), Strings.Get(Strings._OK));
            return;
        }
        StartCoroutine(Net.Instance.Login(userNm, userPw));
    }

    /// <summary>
    /// Checks run in order: screen name, username, email, then password. Only the first failing
    /// check shows a message. Only the length of the email is checked here.
    /// </summary>
    public void Register()
    {
        string userNm = regNm.text;
        string userPw = regPw.text;
        string userS = regScreen.text.Trim();
        string userE = regEmail.text.Trim();

        if (userS.Length < 3) {
            ShowMessage(Strings.Get(22), Strings.Get(Strings._OK));
            return;
        }
        if (userNm.Length < 3) {
            ShowMessage(Strings.Get(6), Strings.Get(Strings._OK));
            return;
        }
        if (userE.Length < 5) {
            ShowMessage(Strings.Get(4), Strings.Get(Strings._OK));
            return;
        }
        if (!QuickCheckPassword(userPw, userNm)) {
            return;
        }

        // Copies the new credentials into the login fields so the user can log in right after
        // registering.
        loginNm.text = userNm;
        loginPw.text = userPw;

        StartCoroutine(Net.Instance.Register(userNm, userPw, userS, userE));
    }

    /// <summary>
    /// Rejects passwords under 5 characters or ones that contain the username, ignoring case.
    /// Example: username "Bob" and password "mybob12" is rejected. The length guard matters because
    /// every string contains the empty string.
    /// </summary>
    private bool QuickCheckPassword(string pw, string nm) {
        if (pw.Length < 5 || (pw.ToLower().Contains(nm.ToLower()) && nm.Length > 0)) {
            ShowMessage(Strings.Get(5), Strings.Get(Strings._OK));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fills every field from Main.Player while openingProfile is true, so toggle and dropdown
    /// events do not rearrange the payout panels. The page number is appended to the panel name, so
    /// 2 opens "Profile2".
    /// </summary>
    public void OpenProfile(int page)
    {
        openingProfile = true;

        pUsername.text = Main.Player.Username;
        pScreenName.text = Main.Player.ScreenName;
		pEmail.text = Main.Player.Email;
		pPhone.text = Main.Player.Phone;
		pWallet.text = Main.Player.Wallet;

        pNotifyBuy.isOn = Main.Player.BuyNotify;
        pNotifySale.isOn = Main.Player.SellNotify;
        pNotifyBuySMS.isOn = Main.Player.BuyNotifySMS;
        pNotifySaleSMS.isOn = Main.Player.SellNotifySMS;

        pReinvest.isOn = Main.Player.Reinvest;
        payoutDropdown.value = Main.Player.PayoutOpt;
        countryDrop.SetSelectedCountry(Main.Player.CountryCode);
        payoutPanel.SetActive(!Main.Player.Reinvest);

        paypalAddress.text = Main.Player.PayPal;

        // Only the payout panel that matches the saved payout option is shown.
        for (int i = 0; i < payoutPanels.Length; i++)
        {
            payoutPanels[i].SetActive(Main.Player.PayoutOpt == i);
        }

        openingProfile = false;

        CheckNotify();

		ShowPanel("Profile"+page);
    }

    public void SubmitProfile()
    {
        string email = pEmail.text.Trim();
        string paypalAddr = paypalAddress.text.Trim();
        // Spaces are removed before the length check. Example: "555 12" becomes "55512", which has
        // 5 characters and passes.
        string phone = pPhone.text.Trim().Replace(" ", string.Empty);
        string wallet = pWallet.text.Trim();

        bool notifyBuy = pNotifyBuy.isOn;
        bool notifySale = pNotifySale.isOn;
        bool notifyBuySMS = pNotifyBuySMS.isOn;
        bool notifySaleSMS = pNotifySaleSMS.isOn;
        bool reinvest = pReinvest.isOn;
        int payout = payoutDropdown.value;
        string country = countryDrop.GetSelectedCountryCode();

        // An empty email is allowed. A non-empty email must have at least 3 characters and contain
        // '@'. Each failure reopens the profile page that holds the bad field.
        if (email.Length > 0) {
            if (email.Length < 3 || !email.Contains("@"))
            {
                ShowPanel("Profile2");
                ShowMessage(Strings.Get(4), Strings.Get(Strings._OK));
                return;
            }
        }

        if (phone.Length > 0 && phone.Length < 5) {
            ShowPanel("Profile2");
            ShowMessage(Strings.Get(20), Strings.Get(Strings._OK));
            return;
        }

        // The wallet length is checked only for payout option 0. A non-empty wallet under 26
        // characters is rejected, and an empty one passes.
        if (payout == 0 && wallet.Length > 0 && wallet.Length < 26)
        {
            ShowPanel("Profile3");
            ShowMessage(Strings.Get(21), Strings.Get(Strings._OK));
            return;
        }

		HideActivePanel();

        // A request is sent only if at least one value differs from Main.Player. With no changes
        // the panel just closes.
        if (email != Main.Player.Email ||
            phone != Main.Player.Phone ||
            wallet != Main.Player.Wallet ||
            country != Main.Player.CountryCode ||
            notifyBuy != Main.Player.BuyNotify ||
            notifySale != Main.Player.SellNotify ||
            reinvest != Main.Player.Reinvest ||
            payout != Main.Player.PayoutOpt ||
            notifyBuySMS != Main.Player.BuyNotifySMS ||
            notifySaleSMS != Main.Player.SellNotifySMS ||
            paypalAddr != Main.Player.PayPal
            ) {
            StartCoroutine(Net.Instance.UpdateProfile(email, phone, wallet, notifyBuy, notifySale, notifyBuySMS, notifySaleSMS, country, reinvest, payout, paypalAddr));
        }
    }

    /// <summary>
    /// A trimmed name of at least 3 characters is required. An unchanged name returns to page 1
    /// without a request.
    /// </summary>
    public void SubmitScreenName()
    {
        string screenName = pScreenName.text.Trim();

        if (screenName.Length < 3) {
            ShowPanel("Profile1");
            ShowMessage(Strings.Get(22), Strings.Get(Strings._OK));
            return;
        }

        if (screenName != Main.Player.ScreenName) {
            StartCoroutine(Net.Instance.ChangeScreenName(screenName));
        } else {
            ShowPanel("Profile1");
        }
    }

    public void SubmitPassword()
    {
        string pw = passNew.text;

        if (!QuickCheckPassword(pw, Main.Player.Username)) {
            return;
        }

        // The field is cleared only after the check passes, so a rejected password stays in the
        // field to be edited.
        passNew.text = string.Empty;
        StartCoroutine(Net.Instance.ChangePassword(pw));
    }

    public void ClosePassword()
    {
        passNew.text = string.Empty;
        ShowPanel("Profile1");
    }

    /// <summary>
    /// Puts back the stored values, discarding any unsent edits to the email, phone and wallet
    /// fields.
    /// </summary>
    public void CloseProfile()
    {
        pEmail.text = Main.Player.Email;
        pPhone.text = Main.Player.Phone;
		pWallet.text = Main.Player.Wallet;
        HideActivePanel();
    }

    /// <summary>
    /// Starts polling for email verification and clears both code fields before the panel opens.
    /// </summary>
    public void ShowVerifyEmail() {
        autoCheckEmailVerify = true;
        checkTimer = 1;
        notifyMenu.SetActive(false);
        cEmail.text = Main.Player.Email;
        cPhone.text = Main.Player.Phone;
        cEmailCode.text = string.Empty;
        cPhoneCode.text = string.Empty;
        ShowPanel("VerifyEmail");
    }

    public void ShowVerifyPhone() {
        notifyMenu.SetActive(false);
        cEmail.text = Main.Player.Email;
        cPhone.text = Main.Player.Phone;
        cEmailCode.text = string.Empty;
        cPhoneCode.text = string.Empty;
        ShowPanel("VerifyPhone");
    }

    /// <summary>
    /// The code is trimmed and lower-cased before it is sent, so the case of the input does not
    /// matter.
    /// </summary>
    public void DoVerifyPhone() {
        string vcode = cPhoneCode.text.Trim().ToLower();
        StartCoroutine(Net.Instance.VerifyPhone(vcode));
    }

    public void DoVerifyEmail() {
        string vcode = cEmailCode.text.Trim().ToLower();
        StartCoroutine(Net.Instance.VerifyEmail(vcode));
    }

    public void HideVerifyPhone() {
        HideActivePanel();
        mustPopVerify = false;
    }

    /// <summary>
    /// Stops polling and ends any verification chain.
    /// </summary>
    public void HideVerifyEmail() {
        autoCheckEmailVerify = false;
        checkTimer = 0;
        HideActivePanel();
        mustPopVerify = false;
    }

    /// <summary>
    /// Both resend buttons share buttonTimer, so resending either code locks both for 300 seconds.
    /// </summary>
    public void ResendPhoneCode() {
        buttonTimer.Value = RESEND_BUTTON_TIMEOUT;
        StartCoroutine(Net.Instance.ResendVerifyPhone());
    }

    public void ResendEmailCode() {
        buttonTimer.Value = RESEND_BUTTON_TIMEOUT;
        StartCoroutine(Net.Instance.ResendVerifyEmail());
    }

    /// <summary>
    /// In a chain started by a profile update, email verification follows if it is still needed.
    /// mustPopVerify stays true so that AfterVerifyEmail clears it later. Outside a chain it
    /// returns to profile page 2.
    /// </summary>
    public void AfterVerifyPhone() {
        HideActivePanel();
        if (mustPopVerify) {
            CheckNotify();
            if (Main.Player.MustVerifyEmail) {
                ShowVerifyEmail();
            }
        } else {
            OpenProfile(2);    
        }
    }

    public void AfterVerifyEmail() {
        autoCheckEmailVerify = false;
        checkTimer = 0;
        HideActivePanel();
        if (mustPopVerify) {
            CheckNotify();
            mustPopVerify = false;
        } else {
            OpenProfile(2);
        }
    }

    /// <summary>
    /// Buttons and labels switch only when the countdown crosses zero. The switch is detected
    /// through the active state of the phone timer's parent, which both branches keep in step with
    /// the email timer. The label shows whole seconds, so 299.6 shows as "300".
    /// </summary>
    private void OnTimerValueChange(float v) {
        if (v <= 0) {
            if (cPhoneTimer.transform.parent.gameObject.activeSelf) {
                cPhoneTimer.transform.parent.gameObject.SetActive(false);
                cEmailTimer.transform.parent.gameObject.SetActive(false);

                cResendPhoneCode.interactable = true;
                cResendEmailCode.interactable = true;
                cResendPhoneCode.transform.GetChild(0).GetComponent<Text>().color = new Color(51 / 255f, 51 / 255f, 51 / 255f, 1);
                cResendEmailCode.transform.GetChild(0).GetComponent<Text>().color = new Color(51 / 255f, 51 / 255f, 51 / 255f, 1);
            }
        } else {
            if (!cPhoneTimer.transform.parent.gameObject.activeSelf) {
                cPhoneTimer.transform.parent.gameObject.SetActive(true);
                cEmailTimer.transform.parent.gameObject.SetActive(true);

                cResendPhoneCode.interactable = false;
                cResendEmailCode.interactable = false;
                cResendPhoneCode.transform.GetChild(0).GetComponent<Text>().color = new Color(51 / 255f, 51 / 255f, 51 / 255f, 0.5f);
                cResendEmailCode.transform.GetChild(0).GetComponent<Text>().color = new Color(51 / 255f, 51 / 255f, 51 / 255f, 0.5f);
            }
            cEmailTimer.text = cPhoneTimer.text = buttonTimer.Value.ToString("F0");
        }
    }

    /// <summary>
    /// Any reply code other than "0" starts a verification chain and the resend lockout, phone
    /// first and then email.
    /// </summary>
    public void OnAfterProfileUpdate(string code) {
        Instance.CheckNotify();
        if (code != "0") {
            mustPopVerify = true;
            buttonTimer.Value = RESEND_BUTTON_TIMEOUT;
            if (Main.Player.MustVerifyPhone) {
                ShowVerifyPhone();
            } else if (Main.Player.MustVerifyEmail) {
                ShowVerifyEmail();
            }
        } else {
            mustPopVerify = false;
        }
    }

    /// <summary>
    /// While polling is on, a callback finishes the email flow. Otherwise it only refreshes the
    /// verification markers.
    /// </summary>
    private void OnEmailCheckVerified() {
        if (autoCheckEmailVerify) {
            AfterVerifyEmail();
        } else {
            CheckNotify();
        }
    }

	/// <summary>
	/// The bool argument is ignored; the current state of the reinvest toggle and payout dropdown
	/// decides which panels show. Payout details are hidden while reinvest is on.
	/// </summary>
	public void UpdatePayoutPanels(bool on)
	{
        if (openingProfile) {
            return;
        }
        payoutPanel.SetActive(!pReinvest.isOn);
        for (int i = 0; i < payoutPanels.Length; i++)
        {
            payoutPanels[i].SetActive(payoutDropdown.value == i);
        }
    }

	/// <summary>
	/// Entry point for the dropdown's int event, which goes through the same refresh.
	/// </summary>
	public void UpdatePayoutPanels2(int v) {
		UpdatePayoutPanels(false);
	}

	public void HidePlayerPanel()
	{
        playerPanel.SetActive(false);
    }

	public void ShowPlayerPanel()
	{
        playerPanel.SetActive(true);
        CheckNotify();
    }

    /// <summary>
    /// The argument is ignored and both values are read again from Main.Player, because regals and
    /// tokens share this handler.
    /// </summary>
    private void OnPlayerRegalsChange(int v)
    {
        regalsText.text = Main.Player.Regals.Value.ToString();
        tokensText.text = Main.Player.Tokens.Value.ToString();
	}

	private void OnDevPointsChanged(float v)
    {
        // Development points are a float and are shown rounded to whole numbers.
        devpointsText.text = Main.Player.DevPoints.Value.ToString("F0");
	}

	private void OnUnitsChanged(int v)
    {
        unitsText.text = Main.Player.UnitsOwned.Value.ToString();
        valueText.text = Main.Player.TotalValue.Value.ToString() + " Regals";
	}

	public void ShowFilterMenu(bool show) {
		filterMenu.SetActive(show);
	}

	/// <summary>
	/// Every filter other than -2 starts a new search, including -1 and 0 to 5, and the value is
	/// passed on to FindUnits. Existing markers are cleared first, whatever the filter.
	/// </summary>
	public void SetFilter(int filter)
    {
        filterMenu.SetActive(false);
        if (Map.Instance == null) {
            return;
        }
        Map.Instance.RemoveAllMarkers();
        if (filter == -2) {
            filterSearching = false;
			filterIcon.text = filterIcons[0];
			filterIcon.GetComponent<Animator>().Play("stop");
			return;
        } else if (filter == -1) {
		} else if (filter >= 0 && filter <= 5) {
		}
        filterSearching = true;
        filterIcon.text = filterIcons[1];
        filterIcon.GetComponent<Animator>().Play("play");
        if (Map.Instance != null) {
            StartCoroutine(Net.Instance.FindUnits(Main.ActiveTownId, filter, OnSearchCompleted));
        }
    }

	private void OnSearchCompleted(List<Net.SearchResult> res)
    {
        // Results that arrive after the filter was reset with -2 are dropped, so they do not bring
        // back markers the user cleared.
        if (!filterSearching) {
            return;
        }
        filterSearching = false;
        filterIcon.text = filterIcons[0];
        filterIcon.GetComponent<Animator>().Play("stop");
        Map.Instance.ShowMarkers(res);
    }

    public void ShowPlayerInfo(bool show)
    {
        ShowPlayerInfo(show, false);
    }

	public void ShowTransactionStats(bool show)
    {
        ShowTransactionStats(show, false);
    }

	/// <summary>
	/// Any running slide is killed first so two tweens never fight over the panel. X = 0 is shown
	/// and X = 160 is hidden. Quick mode snaps at once, and otherwise the tween takes 1 second and
	/// clears its slot when it completes.
	/// </summary>
	private void ShowPlayerInfo(bool show, bool quick)
    {
        if (tweens[0] != null) {
            tweens[0].Kill();
            tweens[0] = null;
        }
        if (quick) {
            playerInfoPanel.anchoredPosition = new Vector2(show ? 0 : 160, playerInfoPanel.anchoredPosition.y);
        } else {
			tweens[0] = playerInfoPanel.DOAnchorPosX(show ? 0 : 160, 1).OnComplete(() => { tweens[0] = null; });
		}
    }

	/// <summary>
	/// Mirrors ShowPlayerInfo, using slot 1 and sliding to -160 to hide, so this panel leaves on
	/// the opposite side.
	/// </summary>
	private void ShowTransactionStats(bool show, bool quick)
    {
        if (tweens[1] != null) {
            tweens[1].Kill();
            tweens[1] = null;
        }
        if (quick) {
            transactionsInfoPanel.anchoredPosition = new Vector2(show ? 0 : -160, transactionsInfoPanel.anchoredPosition.y);
        } else {
			tweens[1] = transactionsInfoPanel.DOAnchorPosX(show ? 0 : -160, 1).OnComplete(() => { tweens[1] = null; });
		}
    }

	public void DeselectBuilding()
    {
        Map.Instance.SelectBuilding(null);
    }

	public void HideBuildingPanel()
	{
		buildingPanel.SetActive(false);
    }

	/// <summary>
	/// A null building opens the panel in its loading state with every row hidden. A real building
	/// refreshes only if the panel is already open, so building data arriving while it is closed is
	/// ignored.
	/// </summary>
	public void ShowBuildingPanel(Building b)
    {
        if(b==null)
        {
            unitInfoScrollbar.value = 1;
			buildingPanel.SetActive(true);
            unitInfoListView.SetActive(false);
            unitInfoLoadView.SetActive(true);
            unitInfoErrorView.SetActive (false);
            unitInfoBottomView.gameObject.SetActive (false);
            unitsBuyButton.interactable = false;
            SetUnitsTotalPrice(0);

            for (int i = 0; i < unitInfoButtons.Length; i++)
            {
                unitInfoButtons[i].SetLoading();
                unitInfoButtons[i].gameObject.SetActive(false);
            }
        } else if (buildingPanel.activeSelf) {
            // The total is recomputed from the current toggles before the rows are refilled, so it
            // reflects the previous row contents.
            OnSelectUnitChanged(true);

            if (unitInfoLoadView.activeSelf)
            {
                unitInfoListView.SetActive(true);
                unitInfoLoadView.SetActive(false);
            }

            // The error view shows when receivedUnitsData is 0, and the bottom bar with the buy
            // button shows only when it is above 0.
            unitInfoErrorView.SetActive(b.receivedUnitsData == 0);
            unitInfoBottomView.SetActive(b.receivedUnitsData>0);

            for (int i=0; i<unitInfoButtons.Length; i++) {
                // Rows past the end of b.units, or whose unit is null, are reset and hidden. The
                // others are filled and shown.
                if (i >= b.units.Length || b.units[i] == null) {
                    unitInfoButtons[i].SetLoading();
                    unitInfoButtons[i].gameObject.SetActive(false);
                } else {
                    unitInfoButtons[i].SetInfo(b.units[i]);
                    unitInfoButtons[i].gameObject.SetActive(true);
                }
            }
		}
	}

    /// <summary>
    /// Adds up the checked rows that have a linked unit. Example: prices 40 and 70 give 110; with
    /// 100 regals the purchase stops and the message button leads to the shop.
    /// </summary>
    public void BuySelectedUnits()
    {
		List<BuildingUnit> sel = new List<BuildingUnit>();
		int totalPrice = 0;
        for (int i = 0; i < unitInfoButtons.Length; i++)
		{
			if(unitInfoButtons[i].toggle.isOn && unitInfoButtons[i].linkedUnit != null)
			{
                totalPrice += unitInfoButtons[i].linkedUnit.price;
				sel.Add(unitInfoButtons[i].linkedUnit);
			}
        }
        // The building is deselected before the funds check, so the selection is cleared even when
        // nothing is bought.
        DeselectBuilding();
        if (sel.Count > 0) {
            if (Main.Player.Regals.Value < totalPrice)
            {
				HideActivePanel();
				ShowMessage(Strings.Get(33), Strings.Get(904), delegate {
					ShowPanel("Shop");
				});
                return;
            }
			// The transaction panel shows its waiting message until OnTransactComplete reports the
			// result.
			ShowTransactPanel();
            StartCoroutine(Net.Instance.BuyUnits(sel, OnTransactComplete));
        }
    }

    #region BUY STUFF

    /// <summary>
    /// The argument is ignored. The total is recalculated from every toggle on each change, and the
    /// buy button is enabled only when the total is above 0.
    /// </summary>
    private void OnSelectUnitChanged(bool not_used)
    {
        int totalPrice = 0;
        for (int i = 0; i < unitInfoButtons.Length; i++)
        {
            if (unitInfoButtons[i].GetComponent<Toggle>().isOn)
            {
                totalPrice += unitInfoButtons[i].linkedUnit.price;
            }
        }
        SetUnitsTotalPrice(totalPrice);
    }

    private void SetUnitsTotalPrice(int totalPrice)
    {
		unitsTotalPrice.text = totalPrice.ToString();
		unitsBuyButton.interactable = totalPrice > 0;
	}

    private void OnTransactComplete(int unitsCount, int totalPrice)
    {
        ShowTransactPanel(unitsCount, totalPrice);
    }

    #endregion

    public void HideTransactPanel()
    {
        transactPanel.SetActive(false);
    }

	/// <summary>
	/// The default -1 means the request is still running, so the waiting message shows. 0 units
	/// shows string 13. Otherwise string 12 is formatted with the count and the total price.
	/// </summary>
	public void ShowTransactPanel(int unitsCount = -1, int totalPrice = -1)
    {
        transactPanel.SetActive(true);
        if (unitsCount < 0) {
            transactMsg1Panel.SetActive(true);
            transactMsg2Panel.SetActive(false);
        } else {
            transactMsg1Panel.SetActive(false);
            transactMsg2Panel.SetActive(true);
            if (unitsCount == 0) {
                transactMsg.text = Strings.Get(13);
            } else {
                transactMsg.text = string.Format(Strings.Get(12), unitsCount, totalPrice);
            }
        }
    }

    /// <summary>
    /// Only interactable rows that are not yet checked are switched on. Each switch fires the
    /// toggle listener, so the total is updated row by row.
    /// </summary>
    public void MarkAll()
    {
        for (int i = 0; i < unitInfoButtons.Length; i++)
        {
            if (unitInfoButtons[i].toggle.interactable)
            {
                if (!unitInfoButtons[i].toggle.isOn)
                {
                    unitInfoButtons[i].toggle.isOn = true;
                }
            }
        }
    }

    /// <summary>
    /// Both strings are ';'-separated slots in which a first character of '1' means earned. Index i
    /// is announced when the new slot starts with '1' and the old slot is missing, empty, or starts
    /// differently. Example: old "1;0;" and new "1;1;1" announce indices 1 and 2.
    /// </summary>
    public void ShowAchyFX(string data)
	{
        achyFx.SetActive(true);

        string[] ss1 = Main.Player.AchievementsData.Split(';');
        string[] ss2 = data.Split(';');

        for (int i = 0; i < MaxAchy; i++)
        {
            if (ss2.Length > i && !string.IsNullOrEmpty(ss2[i]))
            {
                if (ss2[i][0] == '1') {
                    if (ss1.Length <= i || string.IsNullOrEmpty(ss1[i]) || ss1[i][0] != ss2[i][0]) {
                        achyNotify.Add(i);
                    }
                }
            }
        }
    }

    public void ShowAcievements()
	{
        achyFx.SetActive(false);

		// The 22 entries are created once. Later calls only update their status.
		if (achyUIs == null) {
			achyUIs = new List<AchievementGUI>();
			for (int i = 0; i < MaxAchy; i++) {
				GameObject go = Instantiate(achyEntryFab);
				go.transform.SetParent(achyContainer, false);
				AchievementGUI ai = go.GetComponent<AchievementGUI>();
				ai.Init(i);
				achyUIs.Add(ai);
			}
		}

		string[] achys = Main.Player.AchievementsData.Split(';');
		for (int i=0; i<achyUIs.Count; i++) {
			// Missing or empty slots are skipped, so those entries keep their previous status.
			if (achys.Length <= i || string.IsNullOrEmpty(achys[i]))
				continue;
			achyUIs[i].SetStatus(achys[i][0] == '1');
		}

        ShowPanel("Achievements");
    }

    public void ShowSettings()
	{
        volSlider.value = AudioListener.volume;
        fsToggle.isOn = Screen.fullScreen;
        decorToggle.isOn = Main.DecorOn;
        carsToggle.isOn = Main.CarsOn;
        // The dropdown options are built only on the first call. Later calls reuse the lists, so
        // resolutions added after that are not listed.
        if (resolutionIds == null) {
			resolutionIds = new List<int>();
			List<Dropdown.OptionData> ods = new List<Dropdown.OptionData>();
			if (!Application.isMobilePlatform) {
				int currResId = -1;
				for (int i=0; i<Screen.resolutions.Length; i++) {
					// Resolutions below 1024x768 are left out. The current screen size picks the
					// selected entry. If nothing matches, the last listed resolution is chosen and
					// applied. Example: [800x600, 1280x720, 1920x1080] with the screen at 1600x900
					// gives ids [1,2], and 1920x1080 is applied.
					if (Screen.resolutions[i].width < 1024 || Screen.resolutions[i].height < 768) {
						continue;
					}
					resolutionIds.Add(i);
					ods.Add(new Dropdown.OptionData(Screen.resolutions[i].ToString()));
					if (Screen.width == Screen.resolutions[i].width && Screen.height == Screen.resolutions[i].height) {
						currResId = resolutionIds.Count-1;
					}
				}
                if (currResId < 0 && resolutionIds.Count > 0) {
                    currResId = resolutionIds.Count-1;
                    int resId = resolutionIds[currResId];
                    Screen.SetResolution(Screen.resolutions[resId].width, Screen.resolutions[resId].height, Screen.fullScreen);
                }
				resDropdown.options.Clear();
                resDropdown.options.AddRange(ods);
                resDropdown.value = currResId;
                resDropdown.RefreshShownValue();
				// The list is emptied so it can be reused for the quality names below. On mobile
				// it was never filled, and the resolution dropdown is left as it is.
				ods.Clear();
			}

            for (int i=0; i<QualitySettings.names.Length; i++) {
                ods.Add(new Dropdown.OptionData(QualitySettings.names[i]));
            }
			qltDropdown.options.Clear();
            qltDropdown.options.AddRange(ods);
            qltDropdown.value = QualitySettings.GetQualityLevel();
            qltDropdown.RefreshShownValue();
		}

        ShowPanel("Settings");
    }

    /// <summary>
    /// Saves the values already applied to the engine and Main, not the dropdown selections. The
    /// changes themselves took effect earlier, through the change handlers.
    /// </summary>
    public void ApplySettings()
    {
        PlayerPrefs.SetInt("qlt", QualitySettings.GetQualityLevel());
        PlayerPrefs.SetInt("res.w", Screen.width);
        PlayerPrefs.SetInt("res.h", Screen.height);
        PlayerPrefs.SetInt("res.f", Screen.fullScreen ? 1 : 0);
        PlayerPrefs.SetFloat("vol", AudioListener.volume);
        PlayerPrefs.SetInt("decor", Main.DecorOn ? 1 : 0);
        PlayerPrefs.SetInt("cars", Main.CarsOn ? 1 : 0);
        PlayerPrefs.Save();

        // With no logged-in user, settings return to the login panel. Otherwise the panel just
        // closes.
        if (string.IsNullOrEmpty(Main.Player.Username))
        {
            ShowPanel("Login");
        }
        else
        {
            HideActivePanel();
        }

        CheckShowTutorStep();
        
    }

	public void OnQualityChange(int idx)
	{
        QualitySettings.SetQualityLevel(idx);

        if (Map.Instance != null) {
            Map.Instance.OnSettingsChanged();
        }
    }

	/// <summary>
	/// The dropdown index goes through resolutionIds, so dropdown index 0 can stand for any entry
	/// in Screen.resolutions.
	/// </summary>
	public void OnResolutionChanged(int idx)
	{
        idx = resolutionIds[idx];
		Screen.SetResolution(Screen.resolutions[idx].width, Screen.resolutions[idx].height, Screen.fullScreen);
	}

    public void OnFullscreenChanged(bool on)
    {
        Screen.fullScreen = on;
    }

	public void OnVolumeChange(float v) {
        AudioListener.volume = v;
    }

	public void OnDecorSettingChange(bool on) {
        Main.DecorOn = on;
        if (Map.Instance != null) {
            Map.Instance.OnSettingsChanged();
        }
    }

	public void OnCarsSettingChange(bool on) {
        Main.CarsOn = on;
        if (Map.Instance != null) {
            Map.Instance.OnSettingsChanged();
        }
    }

    /// <summary>
    /// 1 resets every step and deletes the saved key. 2 marks every step as seen and saves a string
    /// of all 1s. Any other value does nothing.
    /// </summary>
    public void TutorialSetting(int i) {
        if (i == 1) {
            PlayerPrefs.DeleteKey("tutor");
            for (int t=0; t<tutor.Length; t++) {
                tutor[t] = 0;
            }
            showTutor = true;
            tutorStep = 0;
        } else if (i == 2) {
            string str = string.Empty;
            for (int t=0; t<tutor.Length; t++) {
                str += "1";
                tutor[t] = 1;
            }
            PlayerPrefs.SetString("tutor", str);
            showTutor = false;
            tutorStep = 0;
        }
    }

    /// <summary>
    /// Marks the current step as seen and saves every flag as one digit each, for example "1100".
    /// It then moves to the next unseen step, skipping steps already seen.
    /// </summary>
    public void GotoNextTutorStep() {
        tutor[tutorStep] = 1;
        string ss = string.Empty;
        for (int i=0; i<tutor.Length; i++) {
            ss += tutor[i].ToString();
        }
        PlayerPrefs.SetString("tutor", ss);

        tutorMainPanel.SetActive(false);
        tutorPanels[tutorStep].SetActive(false);
        tutorStep++;
        while (tutorStep < tutorPanels.Length) {
            if (tutor[tutorStep]==0) {
                break;
            }
            tutorStep++;
        }
        CheckShowTutorStep();
    }

    /// <summary>
    /// Nothing shows while the login panel is open. Steps 0 to 8 show only when no map is loaded,
    /// and later steps only when a map is loaded. Steps 3 to 6 bring in the player info, step 7 the
    /// transaction stats, and step 8 hides both.
    /// </summary>
    private void CheckShowTutorStep() {
        if (!showTutor || loginPanel.activeSelf) {
            return;
        }
        // Past the last panel the tutorial turns off for this session. tutorStep is reset so
        // TutorialSetting can start again from 0.
        if (tutorStep >= tutorPanels.Length) {
            tutorStep = 0;
            showTutor = false;
            return;
        }
        if (tutorStep > 8) {
            if (Map.Instance == null) {
                return;
            }
        } else {
            if (Map.Instance != null) {
                return;
            }
            if (tutorStep >= 3 && tutorStep <= 6) {
                ShowPlayerInfo(true);
                ShowTransactionStats(false);
            } else if (tutorStep == 7) {
                ShowPlayerInfo(false);
                ShowTransactionStats(true);
            } else if (tutorStep == 8) {
                ShowPlayerInfo(false);
                ShowTransactionStats(false);
            }
        }

        tutorMainPanel.SetActive(true);
        tutorPanels[tutorStep].SetActive(true);
    }

    /// <summary>
    /// The rate is requested only while ZarUsd is still 0. The panels are set up before the shop
    /// opens, so the right pay-type panel is visible.
    /// </summary>
    public void OpenShop() {
        if (ZarUsd==0) {
            StartCoroutine(Net.Instance.GetZarValue());
        }
        BuyRegalsOptChange(false);
        Show("Shop"); 

    }

    /// <summary>
    /// The argument is ignored and the toggles are read again. Pay type 0 shows its panel. Pay type
    /// 1 shows a loading indicator until ZarUsd is set, then the rate times the selected amount of
    /// 10 to 300. Example: 14.37 × 20 = 287.4, shown as "287".
    /// </summary>
    public void BuyRegalsOptChange(bool b)
    {

        shopPayTypePanel[0].SetActive(false);
        shopPayTypePanel[1].SetActive(false);

        if (shopPayType[0].isOn)
        {
            shopPayTypePanel[0].SetActive(true);
        }
        else if (shopPayType[1].isOn)
        {
            shopPayTypePanel[1].SetActive(true);
            if (ZarUsd == 0)
            {
                zarValue.gameObject.SetActive(false);
                loadingZar.SetActive(true);
            } else {
                zarValue.gameObject.SetActive(true);
                loadingZar.SetActive(false);

                if (shopAmount[0].isOn)
                {
                    zarValue.text = (ZarUsd * 10).ToString("0");
                }
                else if (shopAmount[1].isOn)
                {
                    zarValue.text = (ZarUsd * 20).ToString("0");
                }
                else if (shopAmount[2].isOn)
                {
                    zarValue.text = (ZarUsd * 50).ToString("0");
                }
                else if (shopAmount[3].isOn)
                {
                    zarValue.text = (ZarUsd * 100).ToString("0");
                }
                else if (shopAmount[4].isOn)
                {
                    zarValue.text = (ZarUsd * 200).ToString("0");
                }
                else if (shopAmount[5].isOn)
                {
                    zarValue.text = (ZarUsd * 300).ToString("0");
                }
            }
        }
    }

    /// <summary>
    /// Opens the product page for the selected amount. The panel closes first, so if no amount
    /// toggle is on, it closes without opening a page.
    /// </summary>
    public void BuyRegalsBTCButton() {
        HideActivePanel();
        if (shopAmount[0].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/10-regal-coins-10/");
        }
        else if (shopAmount[1].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/20-regal-coins-20/");
        }
        else if (shopAmount[2].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/50-regal-coins-50/");
        }
        else if (shopAmount[3].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/100-regal-coins-100/");
        }
        else if (shopAmount[4].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/200-regal-coins-200/");
        }
        else if (shopAmount[5].isOn)
        {
            Application.OpenURL("http://shop.citygame.example/product/300-regal-coins-300/");
        }
    }
    #endregion
}
