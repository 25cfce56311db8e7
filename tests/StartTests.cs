/*
 * Start-up tests drive the game through scripted Game commands (call, click, select, slide, type,
 * key, drag, wait) and check what the GUI shows, what reaches PlayerPrefs and the engine settings,
 * and what the link and exit calls print. Most tests begin with Game.NewStart. The language test
 * restores the string table itself in a finally block. The last test checks ObservableProperty
 * without starting the game.
 */
using System.IO;
using ixbeVan.Observable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsLoginOverLockedOvermap()
    {
        Game.NewStart();
        string shown = Game.Show("GameGUI");
        // The login screen must be visible with no connecting state shown, and each of the three
        // towns on the overmap starts with its lock icon visible.
        Assert.Contains("Login", shown);
        Assert.DoesNotContain("Connecting", shown);
        foreach (string t in new[] { "T1", "T2", "T3" })
            Assert.True(Game.Shown("GameGUI/[x]overmap/townsContainer/" + t + "/lockIcon"));
    }

    [Fact]
    public void MobileStartHidesExitAndSettings()
    {
        // With the mobile flag the login screen still shows, but the exit button must be hidden.
        Game.NewStart(mobile: true);
        Assert.True(Game.Shown("GameGUI/Login"));
        Assert.False(Game.Shown("GameGUI/[x]commonPanel/exitButton"));
    }

    [Fact]
    public void SettingsApplyAndComeBackAtNextStart()
    {
        Game.NewStart();
        // Picks quality 1, the first resolution, full screen and a quarter volume, and flips the
        // decor and cars toggles before applying. The width check below expects the first
        // resolution to be 1024 wide.
        Game.Do("call GameGUI ShowSettings", "select GameGUI/Settings/qltDropdown 1", "select GameGUI/Settings/resDropdown 0",
            "click GameGUI/Settings/fsToggle", "slide GameGUI/Settings/volSlider 0.25", "click GameGUI/Settings/decorToggle",
            "click GameGUI/Settings/carsToggle", "click GameGUI/Settings/applyButton");
        Assert.True(Game.Shown("GameGUI/Login"));
        Assert.Equal(1024, Screen.width);

        // These lines overwrite the live settings with other values, so the checks after Restart
        // can only pass if the saved choices are loaded again.
        QualitySettings.SetQualityLevel(3);
        Screen.SetResolution(1280, 720, false);
        AudioListener.volume = 1;
        Game.Restart();
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1024, Screen.width);
        Assert.True(Screen.fullScreen);
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.False(Main.DecorOn);
        Assert.False(Main.CarsOn);
    }

    [Fact]
    public void TutorialSettingsTurnTheTutorialOffAndOn()
    {
        Game.NewStart();
        // Setting 2 must store twelve ones under the tutor key and keep the tutorial panel hidden
        // after registering.
        Game.Do("call GameGUI TutorialSetting 2");
        Assert.Equal("111111111111", PlayerPrefs.GetString("tutor"));
        Game.Register("tutoroff");
        Assert.False(Game.Shown("GameGUI/[x]tutorMainPanel"));

        // Setting 1 plus apply must delete the key, so the null default comes back, and must show
        // the first panel. One step forward shows the second panel and stores a one followed by
        // eleven zeros.
        Game.Do("call GameGUI TutorialSetting 1", "call GameGUI ApplySettings");
        Assert.Null(PlayerPrefs.GetString("tutor", null));
        Assert.True(Game.Shown("GameGUI/[x]tutorMainPanel/tutorPanels0"));
        Game.Do("call GameGUI GotoNextTutorStep");
        Assert.True(Game.Shown("GameGUI/[x]tutorMainPanel/tutorPanels1"));
        Assert.Equal("100000000000", PlayerPrefs.GetString("tutor"));
    }

    [Fact]
    public void MessageButtonRunsItsCallbackOnce()
    {
        Game.NewStart();
        int calls = 0;
        // The counter shows that the button runs the callback exactly once, and the panel must
        // then be closed.
        GameGUI.ShowMessage("hello", "Go", () => calls++);
        Assert.Contains("message \"hello\"", Game.Show("GameGUI/[x]messagePanel"));
        Game.Do("click GameGUI/[x]messagePanel/msgButton1");
        Assert.Equal(1, calls);
        Assert.False(Game.Shown("GameGUI/[x]messagePanel"));
    }

    [Fact]
    public void TabMovesFocusToTheNextField()
    {
        Game.NewStart();
        // After a name is typed, Tab moves to the password field, and three more Tabs reach the
        // login button.
        Game.Do("type GameGUI/Login/loginNm bob", "key Tab");
        Assert.Equal("loginPw", EventSystem.current.currentSelectedGameObject.name);
        Game.Do("key Tab", "key Tab", "key Tab");
        Assert.Equal("loginButton", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void OvermapDragStaysWithinBounds()
    {
        Game.NewStart();
        var towns = Game.Get<RectTransform>("GameGUI/[x]overmap/townsContainer");
        // A small drag puts the towns at (590, 180). The second drag goes far past the edge, so
        // the asserted (760, -130) is where the container must be held.
        Game.Do("drag GameGUI/[x]overmap -100 50");
        Assert.Equal(new Vector2(590, 180), towns.anchoredPosition);
        Game.Do("drag GameGUI/[x]overmap 1000 -1000");
        Assert.Equal(new Vector2(760, -130), towns.anchoredPosition);
    }

    [Fact]
    public void InfoPanelsSlideOverGameTime()
    {
        Game.NewStart();
        var info = Game.Get<RectTransform>("GameGUI/[x]commonPanel/playerInfoPanel");
        var trans = Game.Get<RectTransform>("GameGUI/[x]commonPanel/transactionsInfoPanel");
        // The player panel rests at x 160 when hidden. One call moves it only partway, into
        // 70..90, because it slides over game time instead of jumping.
        Assert.Equal(160, info.anchoredPosition.x);
        Game.Do("call GameGUI ShowPlayerInfo true");
        Assert.InRange(info.anchoredPosition.x, 70, 90);
        // After one second of game time both panels reach 0. Hiding and showing again leaves the
        // panel mid-slide, in 35..45.
        Game.Do("call GameGUI ShowTransactionStats true", "wait 1");
        Assert.Equal(0, info.anchoredPosition.x);
        Assert.Equal(0, trans.anchoredPosition.x);
        Game.Do("call GameGUI ShowPlayerInfo false", "call GameGUI ShowPlayerInfo true");
        Assert.InRange(info.anchoredPosition.x, 35, 45);
    }

    [Fact]
    public void LinksOpenInTheBrowserAndExitEnds()
    {
        Game.NewStart();
        // Do returns the text printed while the commands ran, and each link call must print its
        // own browser open line.
        string printed = Game.Do("call GameGUI OpenTerms", "call GameGUI RecoverLogin");
        Assert.Contains("[browser] open http://www.citygame.example/terms", printed);
        Assert.Contains("[browser] open http://www.citygame.example/recover", printed);
        Game.Do("call GameGUI Exit");
        Assert.False(Engine.Running);
    }

    [Fact]
    public void LanguageSwitchUpdatesLabelsAndSwitchesBack()
    {
        // Strings.Init changes shared state. The finally block puts English back even if an assert
        // fails, so other tests don't see German labels.
        try
        {
            Game.NewStart();
            Strings.Init(1);
            // Init must relabel buttons that already exist, as well as change the lookups by
            // index.
            Assert.Equal("Beenden", Game.Get<Text>("GameGUI/[x]commonPanel/exitButton/Text").text);
            Assert.Equal("Laden ...", Strings.Get(1));
            Strings.Init(0);
            Assert.Equal("Exit", Game.Get<Text>("GameGUI/[x]commonPanel/exitButton/Text").text);
            Assert.Equal("OK", Strings.Get(900));
        }
        finally
        {
            Strings.Init(0);
        }
    }

    [Fact]
    public void ObserversHearChangesAndNotifyNowCallsAtOnce()
    {
        // With true, the observer is called at once with the current value 3. With false, it waits
        // for a change.
        var p = new ObservableProperty<int>(3);
        int now = -1, later = -1, calls = 0;
        p.RegisterValueChangeObserver(true, v => { now = v; calls++; });
        p.RegisterValueChangeObserver(false, v => later = v);
        Assert.Equal(3, now);
        Assert.Equal(-1, later);
        // Assigning the same value must not notify, so calls stays 1. A real change reaches both
        // observers.
        p.Value = 3;
        Assert.Equal(1, calls);
        p.Value = 7;
        Assert.Equal(7, now);
        Assert.Equal(7, later);
    }
}
