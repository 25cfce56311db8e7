/*
 * End-to-end tests of the account screens: each test begins with Game.NewStart, which deletes the
 * prefs and server files, then drives the GUI with console commands through Game.Do and checks
 * shown objects, label text, Main.Player and what the commands printed. Expected messages are
 * compared with Strings.Get entries, so the tests follow whatever text those entries hold. Game
 * time passes only through "wait" commands, so polling, cooldowns and popups are stepped
 * explicitly. Tests that change GameServer's static settings (AcceptedClientVersion, Down) set
 * them back, because all tests in the assembly run one after another against the same static
 * state.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Reads the label even while the message panel is hidden, so text left from an earlier step is
    /// still what it returns.
    /// </summary>
    static string Message() { return Game.Get<Text>("GameGUI/[x]messagePanel/message").text; }

    /// <summary>
    /// Takes the digits after "code is " in printed output, e.g. "... code is 4821" gives "4821";
    /// output without that phrase gives an empty string.
    /// </summary>
    static string Code(string printed) { return Regex.Match(printed, @"code is (\d+)").Groups[1].Value; }

    [Fact]
    public void ConnectHidesItsMessageUnlessTheVersionIsRefused()
    {
        Game.NewStart();
        Assert.False(Game.Shown("GameGUI/[x]messagePanel"));
        // Accepting only "001" makes the server refuse this client, so after a restart the message
        // panel stays up with the refusal text.
        GameServer.AcceptedClientVersion = "001";
        try
        {
            Game.Restart();
            Assert.True(Game.Shown("GameGUI/[x]messagePanel"));
            Assert.Contains("no longer accepted", Message());
        }
        finally
        {
            // Restored in finally so later tests, which share GameServer's static state, connect
            // normally even if an assertion above fails.
            GameServer.AcceptedClientVersion = "000";
        }
    }

    [Fact]
    public void RegisterChecksThenLogsInAndOpensProfilePage2()
    {
        Game.NewStart();
        Game.Do("call GameGUI Show Register");
        // The register button starts disabled on an empty form.
        Assert.False(Game.Get<Button>("GameGUI/Register/regButton").interactable);
        // Password "xbobx" is turned down with message 5, the same message the login and
        // password-change tests expect for "abc" and "mygus1".
        Game.Register("bob", "xbobx");
        Assert.Equal(Strings.Get(5), Message());
        // Only the screen name changes, to the two letters "ab"; message 22 follows, as it does
        // for "Gu" in ScreenNameAndPasswordChange.
        Game.Do("type GameGUI/Register/regScreen ab", "click GameGUI/Register/regButton");
        Assert.Equal(Strings.Get(22), Message());
        // A valid registration logs in at once and opens profile page 2, with isNewReg already
        // cleared by then.
        Game.Register("bob");
        Assert.True(Game.Shown("GameGUI/Profile2"));
        Assert.Equal("bob", Main.Player.Username);
        Assert.False(Main.Player.isNewReg);

        Game.Do("call GameGUI Logout");
        // "BOB" differs from "bob" only in case, yet the name is still reported as taken and the
        // Register screen stays open.
        Game.Register("BOB");
        Assert.Contains("already exists", Message());
        Assert.True(Game.Shown("GameGUI/Register"));
    }

    [Fact]
    public void LoginChecksFillsPlayerUnlocksTownsAndStartsFeed()
    {
        Game.NewStart();
        Game.Register("carol");
        Game.Do("call GameGUI Logout");
        // A two-letter name gives message 6.
        Game.Login("ca", "secret1");
        Assert.Equal(Strings.Get(6), Message());
        Game.Login("carol", "abc");
        Assert.Equal(Strings.Get(5), Message());
        // A six-character wrong password gets the invalid username/password text instead of
        // message 5 or 6.
        Game.Login("carol", "wrong1");
        Assert.Contains("Invalid username/password", Message());

        // Ticking remember-me before logging in is what makes the name reappear in the login field
        // after the restart below; the password field comes back empty.
        Game.Do("click GameGUI/Login/rememberMeToggle");
        Game.Login("carol");
        Assert.False(Game.Shown("GameGUI/Login"));
        // A new account starts with 500 Regals and a value of 0, only T1 unlocked and the first
        // tutorial panel open.
        Assert.Equal("500", Game.Get<Text>("GameGUI/[x]commonPanel/playerInfoPanel/regalsText").text);
        Assert.Equal("0 Regals", Game.Get<Text>("GameGUI/[x]commonPanel/playerInfoPanel/valueText").text);
        Assert.False(Game.Shown("GameGUI/[x]overmap/townsContainer/T1/lockIcon"));
        Assert.True(Game.Shown("GameGUI/[x]overmap/townsContainer/T2/lockIcon"));
        Assert.True(Game.Shown("GameGUI/[x]overmap/townsContainer/T3/lockIcon"));
        Assert.True(Game.Shown("GameGUI/[x]tutorMainPanel/tutorPanels0"));

        // Setting DevPoints to 25 unlocks T2 without any other call, while T3 stays locked.
        Main.Player.DevPoints.Value = 25;
        Assert.False(Game.Shown("GameGUI/[x]overmap/townsContainer/T2/lockIcon"));
        Assert.True(Game.Shown("GameGUI/[x]overmap/townsContainer/T3/lockIcon"));

        // Buying unit 1 costs 20: after the restart the account shows 500 - 20 = 480 Regals and a
        // value of 20.
        Main.Instance.StartCoroutine(Net.Instance.BuyUnits(new[] { new BuildingUnit { id = 1 } }.ToList(), (n, t) => { }));
        // The wait lets the purchase coroutine finish; quit and PlayerPrefs.Save put the
        // remembered name on disk before Restart.
        Game.Do("wait 0.1", "quit");
        PlayerPrefs.Save();
        Game.Restart();
        Assert.Equal("carol", Game.Get<InputField>("GameGUI/Login/loginNm").text);
        Assert.Equal("", Game.Get<InputField>("GameGUI/Login/loginPw").text);
        Game.Do("type GameGUI/Login/loginPw secret1", "click GameGUI/Login/loginButton");
        Assert.Equal("480", Game.Get<Text>("GameGUI/[x]commonPanel/playerInfoPanel/regalsText").text);
        Assert.Equal("20 Regals", Game.Get<Text>("GameGUI/[x]commonPanel/playerInfoPanel/valueText").text);
        Assert.True(Game.Shown("GameGUI/[x]commonPanel/notifyButton"));
    }

    [Fact]
    public void LogoutAndAnEndedSessionReturnToLogin()
    {
        Game.NewStart();
        Game.Register("dave");
        Game.Do("call GameGUI Logout");
        Assert.True(Game.Shown("GameGUI/Login"));
        // Logout clears the player's username and locks T1 again.
        Assert.Null(Main.Player.Username);
        Assert.True(Game.Shown("GameGUI/[x]overmap/townsContainer/T1/lockIcon"));

        Game.Login("dave");
        // Revoking dave's sessions makes the next call that sends his token, here the screen-name
        // submit, fail, and the game falls back to Login with the player cleared.
        GameServer.RevokeSessions("dave");
        Game.Do("call GameGUI OpenProfile 1", "type GameGUI/Profile1/pScreenName Davey", "call GameGUI SubmitScreenName");
        Assert.True(Game.Shown("GameGUI/Login"));
        Assert.Null(Main.Player.Username);
    }

    [Fact]
    public void ProfileSavesChangesAndAsksToVerifyNewEmailAndPhone()
    {
        Game.NewStart();
        Game.Register("erin");
        // The email "bad" gives message 4; msgButton1 then dismisses it.
        Game.Do("type GameGUI/Profile2/pEmail bad");
        Game.Do("call GameGUI SubmitProfile");
        Assert.Equal(Strings.Get(4), Message());
        Game.Do("click GameGUI/[x]messagePanel/msgButton1", "type GameGUI/Profile2/pEmail erin@example.com",
            "type GameGUI/Profile2/pPhone 123");
        // With a valid email, the phone "123" gives message 20.
        Game.Do("call GameGUI SubmitProfile");
        Assert.Equal(Strings.Get(20), Message());

        // Values typed and selected on page 2 are dropped when the player switches to page 3 and
        // back without submitting.
        Game.Do("click GameGUI/[x]messagePanel/msgButton1", "type GameGUI/Profile2/pPhone 082 555 0101",
            "select GameGUI/Profile2/countryDrop 12", "call GameGUI OpenProfile 3", "call GameGUI OpenProfile 2");
        Assert.Equal(string.Empty, Game.Get<InputField>("GameGUI/Profile2/pPhone").text);
        Game.Do("type GameGUI/Profile2/pPhone 082 555 0101", "select GameGUI/Profile2/countryDrop 12");
        // Country entry 12 saves as "ZA", spaces are stripped from the phone, and the printed text
        // line carries the verification code sent to it.
        string printed = Game.Do("call GameGUI SubmitProfile");
        Assert.Contains("[text to 0825550101]", printed);
        Assert.Equal("ZA", Main.Player.CountryCode);
        Assert.Equal("0825550101", Main.Player.Phone);
        Assert.True(Game.Shown("GameGUI/VerifyPhone"));

        Game.Do("call GameGUI HideVerifyPhone", "call GameGUI OpenProfile 2");
        // The saved country is selected again when page 2 reopens.
        Assert.Equal(12, Game.Get<Dropdown>("GameGUI/Profile2/countryDrop").value);
        // One click on pReinvest leaves Reinvest false; the phone is unchanged here and
        // VerifyPhone stays closed after this submit.
        Game.Do("call GameGUI OpenProfile 3", "click GameGUI/Profile3/pReinvest",
            "type GameGUI/Profile3/payoutPanel/payoutPanels0/pWallet 1BoatSLRHtKNngkdXEeobR76b53LETtpyT", "call GameGUI SubmitProfile");
        Assert.False(Main.Player.Reinvest);
        Assert.Equal("1BoatSLRHtKNngkdXEeobR76b53LETtpyT", Main.Player.Wallet);
        Assert.False(Game.Shown("GameGUI/VerifyPhone"));
    }

    [Fact]
    public void VerifyCodesResendAndAutomaticEmailCheck()
    {
        Game.NewStart();
        // The registration's printed output holds the first email code, read later with Code.
        string printed = Game.Do("call GameGUI Show Register", "type GameGUI/Register/regScreen Fay", "type GameGUI/Register/regNm fay",
            "type GameGUI/Register/regEmail fay@example.com", "type GameGUI/Register/regPw secret1", "click GameGUI/Register/termsToggle",
            "click GameGUI/Register/regButton");
        Assert.True(Game.Shown("GameGUI/[x]commonPanel/notifyButton"));
        Game.Do("call GameGUI ShowNotifyMenu true");
        // Only the email item is listed, as no phone was given at registration.
        Assert.True(Game.Shown("GameGUI/[x]commonPanel/notifyMenu/items/verifyEmailItem"));
        Assert.False(Game.Shown("GameGUI/[x]commonPanel/notifyMenu/items/verifyPhoneItem"));

        // A wrong code gives message 41.
        Game.Do("click GameGUI/[x]commonPanel/notifyMenu/items/verifyEmailItem", "type GameGUI/VerifyEmail/cEmailCode 1",
            "call GameGUI DoVerifyEmail");
        Assert.Equal(Strings.Get(41), Message());
        // A resend prints a new code and disables both resend buttons, the phone one included;
        // after 300 seconds of game time the email button works again.
        string resent = Game.Do("click GameGUI/[x]messagePanel/msgButton1", "click GameGUI/VerifyEmail/cResendEmailCode");
        Assert.NotEqual(Code(printed), Code(resent));
        Assert.False(Game.Get<Button>("GameGUI/VerifyEmail/cResendEmailCode").interactable);
        Assert.False(Game.Get<Button>("GameGUI/VerifyPhone/cResendPhoneCode").interactable);
        Game.Do("wait 300");
        Assert.True(Game.Get<Button>("GameGUI/VerifyEmail/cResendEmailCode").interactable);

        // Confirming on the server side is enough: within 5 seconds of game time the game closes
        // VerifyEmail, sets EmailVerified and hides the notify button.
        GameServer.ConfirmEmail("fay", Code(resent));
        Game.Do("wait 5");
        Assert.False(Game.Shown("GameGUI/VerifyEmail"));
        Assert.True(Main.Player.EmailVerified);
        Assert.False(Game.Shown("GameGUI/[x]commonPanel/notifyButton"));

        // Submitting a new phone prints its code, which is typed straight into VerifyPhone.
        string phone = Game.Do("call GameGUI OpenProfile 2", "type GameGUI/Profile2/pPhone 0825550101", "call GameGUI SubmitProfile");
        Game.Do("type GameGUI/VerifyPhone/cPhoneCode " + Code(phone), "call GameGUI DoVerifyPhone");
        Assert.True(Main.Player.PhoneVerified);
        Assert.False(Game.Shown("GameGUI/VerifyPhone"));
    }

    [Fact]
    public void ScreenNameAndPasswordChange()
    {
        Game.NewStart();
        Game.Register("gus");
        // The two-letter name "Gu" gives message 22, while "Gustav" is saved.
        Game.Do("call GameGUI OpenProfile 1", "type GameGUI/Profile1/pScreenName Gu", "call GameGUI SubmitScreenName");
        Assert.Equal(Strings.Get(22), Message());
        Game.Do("type GameGUI/Profile1/pScreenName Gustav", "call GameGUI SubmitScreenName");
        Assert.Equal("Gustav", Main.Player.ScreenName);

        // In the password form "mygus1" gives message 5 and "newpass" message 43; afterwards only
        // the new password logs in, and the old default leaves Username null.
        Game.Do("call GameGUI Show Password", "type GameGUI/Password/passNew mygus1", "call GameGUI SubmitPassword");
        Assert.Equal(Strings.Get(5), Message());
        Game.Do("type GameGUI/Password/passNew newpass", "call GameGUI SubmitPassword");
        Assert.Equal(Strings.Get(43), Message());
        Game.Do("call GameGUI Logout");
        Game.Login("gus");
        Assert.Null(Main.Player.Username);
        Game.Login("gus", "newpass");
        Assert.Equal("gus", Main.Player.Username);
    }

    [Fact]
    public void SupportRequestIsCheckedThenMailed()
    {
        Game.NewStart();
        // Support works without an account: the email "nobody" gives message 4 and the two-letter
        // message "hi" gives message 34.
        Game.Do("call GameGUI Show Support", "type GameGUI/Support/supportEmail nobody", "call GameGUI SendSupportMessage");
        Assert.Equal(Strings.Get(4), Message());
        Game.Do("type GameGUI/Support/supportEmail me@example.com", "type GameGUI/Support/supportMessage hi", "call GameGUI SendSupportMessage");
        Assert.Equal(Strings.Get(34), Message());
        // A longer message is printed as a mail to support with the sender's address, followed by
        // message 42 and the Login screen.
        string printed = Game.Do("type GameGUI/Support/supportMessage Please help me", "call GameGUI SendSupportMessage");
        Assert.Contains("[mail to support] from me@example.com: Please help me", printed);
        Assert.Equal(Strings.Get(42), Message());
        Assert.True(Game.Shown("GameGUI/Login"));
    }

    [Fact]
    public void TransactionsFeedAddsNewRowsAndKeepsTwenty()
    {
        Game.NewStart();
        // hal is registered first so that his purchases later land in the same feed ivy sees.
        Game.Register("hal");
        Game.Do("call GameGUI Logout");
        Game.Register("ivy");
        var container = Game.Find("GameGUI/[x]commonPanel/transactionsInfoPanel/transactionsContainer").transform;
        // The feed starts empty, and a purchase adds no row until game time passes.
        Assert.Equal(0, container.childCount);
        Main.Instance.StartCoroutine(Net.Instance.BuyUnits(Enumerable.Range(1, 3).Select(i => new BuildingUnit { id = i }).ToList(), (n, t) => { }));
        Assert.Equal(0, container.childCount);
        Game.Do("wait 60");
        // Each unit bought so far has added two rows: three units give 6, and one more unit below
        // gives 8.
        Assert.Equal(6, container.childCount);
        Assert.Equal(string.Format(Strings.Get(37), "ivyScreen", "20"), container.GetChild(1).GetComponent<Text>().text);

        // Sixty seconds with the server down leave the rows intact, and the feed keeps updating
        // once the server is back.
        GameServer.Down = true;
        Game.Do("wait 60");
        GameServer.Down = false;
        Main.Instance.StartCoroutine(Net.Instance.BuyUnits(new[] { new BuildingUnit { id = 4 } }.ToList(), (n, t) => { }));
        Game.Do("wait 60");
        Assert.Equal(8, container.childCount);

        Game.Do("call GameGUI Logout");
        Game.Login("hal");
        Game.Do("wait 60");
        // Logging in as hal shows the same 8 rows, so the feed is not kept per player.
        Assert.Equal(8, container.childCount);
        Main.Instance.StartCoroutine(Net.Instance.BuyUnits(Enumerable.Range(1, 12).Select(i => new BuildingUnit { id = i }).ToList(), (n, t) => { }));
        Game.Do("wait 60");
        // Twelve more units would bring 8 + 24 = 32 rows; the container keeps 20, with hal's
        // Strings.Get(37) row for 30 at index 19.
        Assert.Equal(20, container.childCount);
        Assert.Equal(string.Format(Strings.Get(37), "halScreen", "30"), container.GetChild(19).GetComponent<Text>().text);
        Assert.Contains(string.Format(Strings.Get(38), "halScreen", "ivyScreen", "40"),
            container.GetComponentsInChildren<Text>().Select(t => t.text));
    }

    [Fact]
    public void AchievementsShowAndNewOnesPopUpInTurn()
    {
        Game.NewStart();
        Game.Register("joy");
        // The achievements list has 22 entries, the first titled with Strings.Get(1001).
        Game.Do("call GameGUI ShowAcievements");
        var entries = Game.Find("GameGUI/Achievements/achyContainer").GetComponentsInChildren<AchievementGUI>();
        Assert.Equal(22, entries.Length);
        Assert.Equal(Strings.Get(1001), entries[0].transform.GetChild(0).GetComponent<Text>().text);

        // Buying two units raises two popups one after another: the first within 0.1 seconds, the
        // second after 5 more.
        Main.Instance.StartCoroutine(Net.Instance.BuyUnits(Enumerable.Range(1, 2).Select(i => new BuildingUnit { id = i }).ToList(), (n, t) => { }));
        Game.Do("wait 0.1");
        var popups = Game.Find("GameGUI/[x]achyNotify").transform;
        Assert.Equal(1, popups.childCount);
        Game.Do("wait 5");
        Assert.Equal(2, popups.childCount);
        // Right after a tap the first popup's alpha is between 0.4 and 0.6, and 0.6 seconds later
        // it is gone; the other leaves by itself within 9 more seconds.
        Game.Do("call GameGUI/[x]achyNotify/AchyPopup(Clone) Tap");
        Assert.InRange(popups.GetChild(0).GetComponent<CanvasGroup>().alpha, 0.4f, 0.6f);
        Game.Do("wait 0.6");
        Assert.Equal(1, popups.childCount);
        Game.Do("wait 9");
        Assert.Equal(0, popups.childCount);

        Game.Do("call GameGUI ShowAcievements");
        // After the two purchases entry 1's image is tinted yellow and entry 2's grey.
        Assert.Equal(new Color(1, 1, 0.5f, 1), entries[1].transform.GetChild(2).GetComponent<Image>().color);
        Assert.Equal(new Color(0.8f, 0.8f, 0.8f, 1), entries[2].transform.GetChild(2).GetComponent<Image>().color);
    }

    [Fact]
    public void ShopShowsTheZarAmountAndOpensTheProduct()
    {
        Game.NewStart();
        Game.Register("kim");
        // With pay type 1, the first amount shows 145 in zarValue and amount 2 shows 725, five
        // times as much; clicking amount 2 again keeps it selected.
        Game.Do("call GameGUI OpenShop", "click GameGUI/Shop/shopPayType1");
        Assert.Equal("145", Game.Get<Text>("GameGUI/Shop/shopPayTypePanel1/zarValue").text);
        Game.Do("click GameGUI/Shop/shopAmount2");
        Assert.Equal("725", Game.Get<Text>("GameGUI/Shop/shopPayTypePanel1/zarValue").text);
        Game.Do("click GameGUI/Shop/shopAmount2");
        Assert.True(Game.Get<Toggle>("GameGUI/Shop/shopAmount2").isOn);
        // Pay type 0's btc button prints the product page the browser would open.
        string printed = Game.Do("click GameGUI/Shop/shopPayType0", "click GameGUI/Shop/shopPayTypePanel0/btcButton");
        Assert.Contains("[browser] open http://shop.citygame.example/product/50-regal-coins-50/", printed);
    }
}
