/*
 * Talks to the game's backend through Parse: the version check at start, the account (login,
 * register, logout, profile, screen name, password, verification, support), the transactions feed,
 * the shop's exchange rate and the towns' units (a building's units, search, purchase). Each job is
 * a coroutine that GameGUI or Map starts; answers go into Main.Player and back to GameGUI. A failed
 * call shows the backend's message; an ended session sends the player back to the login screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

public class Net : MonoBehaviour
{
    public class SearchResult
    {
        public string townId;
        public int unitId;
    }

    public static Net Instance { get; private set; }

    int transactionsSeen;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    bool Failed(Task task)
    {
        if (!task.IsFaulted)
            return false;
        GameGUI.ShowLoad(false);
        ParseException e = task.Exception.InnerException as ParseException;
        if (e != null && e.Code == ParseException.ErrorCode.InvalidSessionToken)
            Main.Instance.InvalidSessionDetected();
        else
            GameGUI.ShowMessage(task.Exception.InnerException.Message, Strings.Get(Strings._OK));
        return true;
    }

    IEnumerator Call(string function, Dictionary<string, object> args, Action<object> onDone)
    {
        Task<object> task = ParseCloud.CallFunctionAsync<object>(function, args ?? new Dictionary<string, object>());
        while (!task.IsCompleted)
            yield return null;
        if (!Failed(task))
            onDone(task.Result);
    }

    void ReadPlayer(IDictionary<string, object> d, bool atLogin)
    {
        Player p = Main.Player;
        p.Username = (string)d["username"];
        p.ScreenName = (string)d["screenName"];
        p.Email = (string)d["email"];
        p.Phone = (string)d["phone"];
        p.Wallet = (string)d["wallet"];
        p.PayPal = (string)d["paypal"];
        p.CountryCode = (string)d["country"];
        p.BuyNotify = (bool)d["buyNotify"];
        p.SellNotify = (bool)d["sellNotify"];
        p.BuyNotifySMS = (bool)d["buyNotifySMS"];
        p.SellNotifySMS = (bool)d["sellNotifySMS"];
        p.Reinvest = (bool)d["reinvest"];
        p.PayoutOpt = (int)d["payout"];
        p.EmailVerified = (bool)d["emailVerified"];
        p.PhoneVerified = (bool)d["phoneVerified"];
        p.Regals.Value = (int)d["regals"];
        p.Tokens.Value = (int)d["tokens"];
        p.UnitsOwned.Value = (int)d["unitsOwned"];
        p.TotalValue.Value = (int)d["totalValue"];
        p.DevTR.Value = (int)d["devTR"];
        p.DevPoints.Value = (float)d["devPoints"];
        if (atLogin)
            p.AchievementsData = (string)d["achievements"];
        else
            p.UpdateAchievementsData((string)d["achievements"]);
    }

    IEnumerator RefreshPlayer()
    {
        yield return Call("getPlayer", null, r => ReadPlayer((IDictionary<string, object>)r, false));
    }

    public IEnumerator Connect()
    {
        GameGUI.ShowMessage(Strings.Get(Strings._Connecting));
        yield return Call("connect", new Dictionary<string, object> { { "version", Main.Instance.CONNECT_VERSION } },
            r => GameGUI.HideMessage());
    }

    IEnumerator AfterLogin(Task task)
    {
        while (!task.IsCompleted)
            yield return null;
        if (Failed(task))
            yield break;
        yield return Call("getPlayer", null, r =>
        {
            ReadPlayer((IDictionary<string, object>)r, true);
            GameGUI.ShowLoad(false);
            GameGUI.HideActivePanel();
            Main.Instance.OnUserLogedIn();
            GameGUI.OnUserLogin();
            GameGUI.Instance.CheckNotify();
        });
    }

    public IEnumerator Login(string username, string password)
    {
        GameGUI.ShowLoad(true);
        yield return AfterLogin(ParseUser.LogInAsync(username, password));
    }

    public IEnumerator Register(string username, string password, string screenName, string email)
    {
        GameGUI.ShowLoad(true);
        ParseUser user = new ParseUser { Username = username, Password = password, Email = email };
        user["screenName"] = screenName;
        Main.Player.isNewReg = true;
        yield return AfterLogin(user.SignUpAsync());
        if (Main.Player.Username == null)
            Main.Player.isNewReg = false;
    }

    public IEnumerator Logout()
    {
        Task task = ParseUser.LogOutAsync();
        while (!task.IsCompleted)
            yield return null;
        Main.Player.Username = null;
        Main.Instance.overmap.UpdateLockStates();
        Main.Instance.UnloadMap();
    }

    public IEnumerator UpdateProfile(string email, string phone, string wallet, bool notifyBuy, bool notifySale, bool notifyBuySMS,
        bool notifySaleSMS, string country, bool reinvest, int payout, string paypal)
    {
        var args = new Dictionary<string, object>
        {
            { "email", email }, { "phone", phone }, { "wallet", wallet }, { "notifyBuy", notifyBuy }, { "notifySale", notifySale },
            { "notifyBuySMS", notifyBuySMS }, { "notifySaleSMS", notifySaleSMS }, { "country", country },
            { "reinvest", reinvest }, { "payout", payout }, { "paypal", paypal }
        };
        string code = null;
        yield return Call("updateProfile", args, r => code = (string)r);
        if (code == null)
            yield break;
        yield return RefreshPlayer();
        GameGUI.Instance.OnAfterProfileUpdate(code);
    }

    public IEnumerator ChangeScreenName(string screenName)
    {
        yield return Call("changeScreenName", new Dictionary<string, object> { { "screenName", screenName } }, r =>
        {
            Main.Player.ScreenName = screenName;
            GameGUI.Instance.OpenProfile(1);
        });
    }

    public IEnumerator ChangePassword(string password)
    {
        yield return Call("changePassword", new Dictionary<string, object> { { "password", password } }, r =>
        {
            GameGUI.Instance.OpenProfile(1);
            GameGUI.ShowMessage(Strings.Get(43), Strings.Get(Strings._OK));
        });
    }

    IEnumerator Verify(string function, string code, Action onVerified)
    {
        yield return Call(function, new Dictionary<string, object> { { "code", code } }, r =>
        {
            if ((bool)r)
                onVerified();
            else
                GameGUI.ShowMessage(Strings.Get(41), Strings.Get(Strings._OK));
        });
    }

    public IEnumerator VerifyEmail(string code)
    {
        yield return Verify("verifyEmail", code, () =>
        {
            Main.Player.EmailVerified = true;
            GameGUI.Instance.AfterVerifyEmail();
        });
    }

    public IEnumerator VerifyPhone(string code)
    {
        yield return Verify("verifyPhone", code, () =>
        {
            Main.Player.PhoneVerified = true;
            GameGUI.Instance.AfterVerifyPhone();
        });
    }

    public IEnumerator ResendVerifyEmail()
    {
        yield return Call("resendVerifyEmail", null, r => { });
    }

    public IEnumerator ResendVerifyPhone()
    {
        yield return Call("resendVerifyPhone", null, r => { });
    }

    public IEnumerator CheckEmailVerified(Action onVerified)
    {
        yield return Call("checkEmailVerified", null, r =>
        {
            if ((bool)r)
            {
                Main.Player.EmailVerified = true;
                onVerified();
            }
        });
    }

    public IEnumerator SupportRequest(string email, string message)
    {
        yield return Call("supportRequest", new Dictionary<string, object> { { "email", email }, { "message", message } }, r =>
        {
            if (string.IsNullOrEmpty(Main.Player.Username))
                GameGUI.ShowPanel("Login");
            else
                GameGUI.HideActivePanel();
            GameGUI.ShowMessage(Strings.Get(42), Strings.Get(Strings._OK));
        });
    }

    /// <summary>Hands on the rows added since the last call, or null when the call failed (not when the session ended).</summary>
    public IEnumerator GetLastTransactions(Action<List<string[]>> callback)
    {
        List<string[]> rows = null;
        yield return Call("getLastTransactions", new Dictionary<string, object> { { "after", transactionsSeen } }, r =>
        {
            IDictionary<string, object> d = (IDictionary<string, object>)r;
            transactionsSeen = (int)d["count"];
            rows = ((IList<object>)d["rows"]).Cast<string[]>().ToList();
        });
        if (rows != null || Main.Player.Username != null)
            callback(rows);
    }

    public IEnumerator GetZarValue()
    {
        yield return Call("getZarValue", null, r =>
        {
            GameGUI.Instance.ZarUsd = (float)r;
            GameGUI.Instance.BuyRegalsOptChange(false);
        });
    }

    public IEnumerator LoadBuildingUnits(Building building, Action onLoaded)
    {
        var args = new Dictionary<string, object> { { "townId", Main.ActiveTownId }, { "unitIds", building.unitIds.ToArray() } };
        yield return Call("getUnits", args, r =>
        {
            building.LoadData(((IList<ParseObject>)r));
            onLoaded();
        });
    }

    public IEnumerator FindUnits(string townId, int filter, Action<List<SearchResult>> callback)
    {
        var args = new Dictionary<string, object> { { "townId", townId }, { "filter", filter } };
        yield return Call("findUnits", args, r =>
            callback(((IList<object>)r).Select(id => new SearchResult { townId = townId, unitId = (int)id }).ToList()));
    }

    public IEnumerator BuyUnits(List<BuildingUnit> units, Action<int, int> callback)
    {
        var args = new Dictionary<string, object> { { "townId", Main.ActiveTownId }, { "unitIds", units.Select(u => u.id).ToArray() } };
        IDictionary<string, object> result = null;
        yield return Call("buyUnits", args, r => result = (IDictionary<string, object>)r);
        if (result == null)
            yield break;
        yield return RefreshPlayer();
        callback((int)result["count"], (int)result["total"]);
    }
}
