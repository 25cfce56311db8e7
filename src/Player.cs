/*
 * Holds the logged-in player's account details, contact and payout options, and currency and
 * progress values. The numeric values are ObservableProperty fields that are read through .Value,
 * as OvermapTown does with DevPoints and DevTR for its unlock checks.
 */
using ixbeVan.Observable;
using UnityEngine;

public class Player
{
    public bool isNewReg = false;

    public string Username;
    public string ScreenName;
    public string Email;
    public string Phone;
    public string Wallet;
    public string PayPal;

    public ObservableProperty<int> Regals = new ObservableProperty<int>(0);
    public ObservableProperty<int> Tokens = new ObservableProperty<int>(0);

    public ObservableProperty<int> DevTR = new ObservableProperty<int>(0);
    public ObservableProperty<float> DevPoints = new ObservableProperty<float>(0);

    public ObservableProperty<int> UnitsOwned = new ObservableProperty<int>(0);
    public ObservableProperty<int> TotalValue = new ObservableProperty<int>(0);

    public bool BuyNotify;
    public bool SellNotify;
    public bool BuyNotifySMS;
    public bool SellNotifySMS;

    public bool Reinvest;

    public int PayoutOpt;
    public bool PhoneVerified;
    public bool EmailVerified;

    public string CountryCode;

    public string AchievementsData;
    public bool MustVerifyEmail 
    {
       // True only when an email is on record and not yet verified; with no email there is nothing
       // to verify.
       get { return !EmailVerified && !string.IsNullOrEmpty(Email); }
    }

    public bool MustVerifyPhone
    {
        get { return !PhoneVerified && !string.IsNullOrEmpty(Phone); }
    }

    public void UpdateAchievementsData(string data)
    {
        // The effect plays only when the data has actually changed, and it receives the new data
        // before that data is stored.
        if (AchievementsData != data)
        {
            GameGUI.Instance.ShowAchyFX(data);
            AchievementsData = data;
        }
    }
}
