/*
 * Tests of a town's map: OpenTown makes a fresh account and enters a town, and each test then
 * selects buildings, buys units, filters, moves the camera, changes settings or switches towns,
 * checking GUI objects, Map.Instance and Main.Player. Unit rows are read as the text the console's
 * show command prints, and assertions look for fields such as level "5" in it. The figures build
 * on the account tests: a new account has 500 Regals and only T1 unlocked, and 25 dev points
 * unlock T2.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Rows are named UnitInfo-1, UnitInfo-2 and so on; B1 shows no row 11.
    /// </summary>
    const string Units = "GameGUI/[x]buildingPanel/unitInfoListView/unitInfoContainer/UnitInfo-";

    /// <summary>
    /// TutorialSetting 2 is set before registering, and CloseProfile closes the profile page that
    /// registration opens, so the town click reaches the overmap.
    /// </summary>
    internal static void OpenTown(string player, string town = "T1")
    {
        Game.NewStart();
        Game.Do("call GameGUI TutorialSetting 2");
        Game.Register(player);
        Game.Do("call GameGUI CloseProfile", "click GameGUI/[x]overmap/townsContainer/" + town);
    }

    static string Row(int i) { return Game.Show(Units + i); }

    [Fact]
    public void OpeningAndLeavingATown()
    {
        Game.NewStart();
        Game.Do("call GameGUI TutorialSetting 2");
        Game.Register("lea");
        Game.Do("call GameGUI CloseProfile");
        // Calling OnClick directly shows the load panel first; the map exists only after 0.1
        // seconds of game time.
        Main.Instance.overmap.OnClick(Main.Instance.overmap.towns[0]);
        Assert.True(Game.Shown("GameGUI/[x]loadPanel"));
        Game.Do("wait 0.1");
        Assert.NotNull(Map.Instance);
        Assert.False(Game.Shown("GameGUI/[x]loadPanel"));
        Assert.False(Game.Shown("GameGUI/[x]overmap"));
        Assert.True(Game.Shown("GameGUI/[x]commonPanel/filterBar"));
        Assert.True(Game.Shown("GameGUI/[x]mobileControls"));

        // Leaving the town destroys the Map object and hides the building panel and the filter
        // bar.
        Game.Do("click Map/B1", "call GameGUI BackToMap");
        Assert.Null(Game.Find("Map"));
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel"));
        Assert.True(Game.Shown("GameGUI/[x]overmap"));
        Assert.False(Game.Shown("GameGUI/[x]commonPanel/filterBar"));

        // T2 and T3 are still locked for a new account, so clicking them opens no map.
        Game.Do("click GameGUI/[x]overmap/townsContainer/T2", "click GameGUI/[x]overmap/townsContainer/T3");
        Assert.Null(Game.Find("Map"));
        Assert.True(Game.Shown("GameGUI/[x]overmap"));
    }

    [Fact]
    public void ClickingABuildingListsItsUnits()
    {
        OpenTown("max");
        // The load view shows until B1's units arrive; the rows then hold each unit's id, cost,
        // level and owner, plus a special mark on some, with unit 5 costing 10.
        Map.Instance.SelectBuilding(Game.Get<Building>("Map/B1"));
        Assert.True(Game.Shown("GameGUI/[x]buildingPanel/unitInfoLoadView"));
        Game.Do("wait 0.1");
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel/unitInfoLoadView"));
        Assert.Contains("id \"5\"", Row(5));
        Assert.Contains("cost \"10\"", Row(5));
        Assert.Contains("level \"5\"", Row(5));
        Assert.Contains("owner \"Bitopia\"", Row(5));
        Assert.Contains("special", Row(5));
        Assert.DoesNotContain("special", Row(4));
        Assert.False(Game.Shown(Units + "11"));
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel/unitInfoErrorView"));

        // Escape closes the building panel; B4 instead shows the error view without the bottom
        // buying view.
        Game.Do("key Escape");
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel"));
        Game.Do("click Map/B4");
        Assert.True(Game.Shown("GameGUI/[x]buildingPanel/unitInfoErrorView"));
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel/unitInfoBottomView"));
        Game.Do("call GameGUI DeselectBuilding");
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel"));

        // With Settings open, clicking a building opens no panel.
        Game.Do("call GameGUI ShowSettings", "click Map/B1");
        Assert.False(Game.Shown("GameGUI/[x]buildingPanel"));
    }

    [Fact]
    public void BuyingSelectedUnits()
    {
        OpenTown("ned");
        // Units 1 and 2 together total 50 and unit 2 alone 30, so unit 1 costs 20; MarkAll selects
        // all ten rows for 300.
        Game.Do("click Map/B1", "click " + Units + "1", "click " + Units + "2");
        Assert.Equal("50", Game.Get<Text>("GameGUI/[x]buildingPanel/unitInfoBottomView/unitsTotalPrice").text);
        Game.Do("click " + Units + "1");
        Assert.Equal("30", Game.Get<Text>("GameGUI/[x]buildingPanel/unitInfoBottomView/unitsTotalPrice").text);
        Game.Do("call GameGUI MarkAll");
        Assert.Equal("300", Game.Get<Text>("GameGUI/[x]buildingPanel/unitInfoBottomView/unitsTotalPrice").text);
        // Buying all ten leaves 500 - 300 = 200 Regals, sets total value to 300 and dev points to
        // 30.
        Game.Do("call GameGUI BuySelectedUnits");
        Assert.Equal(string.Format(Strings.Get(12), 10, 300), Game.Get<Text>("GameGUI/[x]transactPanel/transactMsg2Panel/transactMsg").text);
        Assert.Equal(200, Main.Player.Regals.Value);
        Assert.Equal(10, Main.Player.UnitsOwned.Value);
        Assert.Equal(300, Main.Player.TotalValue.Value);
        Assert.Equal(30f, Main.Player.DevPoints.Value);

        Game.Do("call GameGUI HideTransactPanel", "click Map/B1");
        // Bought rows are disabled and show the buyer's screen name as owner.
        Assert.Contains("(disabled)", Row(1));
        Assert.Contains("owner \"nedScreen\"", Row(1));

        // With 200 Regals left, buying after marking B2 and B3 ends in message 33, whose first
        // button opens the Shop.
        Game.Do("click Map/B2", "call GameGUI MarkAll", "click Map/B3", "call GameGUI MarkAll", "call GameGUI BuySelectedUnits");
        Assert.Equal(Strings.Get(33), Game.Get<Text>("GameGUI/[x]messagePanel/message").text);
        Game.Do("click GameGUI/[x]messagePanel/msgButton1");
        Assert.True(Game.Shown("GameGUI/Shop"));
    }

    [Fact]
    public void FilterMarksBuildingsAboveTheirHeight()
    {
        OpenTown("ola");
        // After one unit is bought in B2, filter -1 places a single marker at (30, 30, 0), filter
        // 5 marks four buildings and filter -2 leaves no marker under Map.
        Game.Do("click Map/B2", "click " + Units + "1", "call GameGUI BuySelectedUnits", "call GameGUI HideTransactPanel");
        Game.Do("call GameGUI SetFilter -1");
        GameObject marker = Game.Find("Map/Marker(Clone)");
        Assert.Equal(new Vector3(30, 30, 0), marker.transform.position);
        Assert.Single(Map.Instance.GetComponentsInChildren<Building>(), b => b.marker != null);
        Game.Do("call GameGUI SetFilter 5");
        Assert.Equal(4, Map.Instance.GetComponentsInChildren<Building>().Count(b => b.marker != null));
        Game.Do("call GameGUI SetFilter -2");
        Assert.Null(Game.Find("Map/Marker(Clone)"));
    }

    [Fact]
    public void CameraZoomsAndTurnsWhileHeld()
    {
        OpenTown("pia");
        CameraController cam = CameraController.Instance;
        // The third argument of Assert.Equal compares to three decimal places; holding zoom takes
        // the distance from 40 to 20 over two seconds, and releasing keeps it there.
        Game.Do("call GameGUI CamZoom true");
        Assert.Equal(40, cam.distance, 3);
        Game.Do("wait 2");
        Assert.Equal(20, cam.distance, 3);
        // CamRotate false turns the angle to -30 with no wait, CamRotateR leaves it there, and the
        // light sits at the camera's position.
        Game.Do("call GameGUI CamZoomR", "call GameGUI CamRotate false");
        Assert.Equal(20, cam.distance, 3);
        Assert.Equal(-30, cam.angle, 3);
        Game.Do("call GameGUI CamRotateR");
        Assert.Equal(-30, cam.angle, 3);
        Assert.Equal(cam.transform.position, Game.Find("Light").transform.position);
    }

    [Fact]
    public void SettingsReachTheOpenMap()
    {
        OpenTown("quin");
        // Each click on the decor toggle followed by HideActive flips decor0's trees: off, then on
        // again.
        Game.Do("call GameGUI ShowSettings", "click GameGUI/Settings/decorToggle", "call GameGUI HideActive");
        Assert.False(Game.Shown("Map/decor0/Trees"));
        Game.Do("call GameGUI ShowSettings", "click GameGUI/Settings/decorToggle", "call GameGUI HideActive");
        Assert.True(Game.Shown("Map/decor0/Trees"));
        // With Main.DecorOn set false directly, a quality change to 2 leaves decor1 hidden.
        Main.DecorOn = false;
        Game.Do("call GameGUI OnQualityChange 2");
        Assert.False(Game.Shown("Map/decor1"));
    }

    [Fact]
    public void SwitchingTownsAfterBuyingAndLoggingOutOnAMap()
    {
        OpenTown("rex");
        // Buying all of B1 brings 30 dev points, over the 25 that unlock T2, so T2 opens here as
        // scene map-2 with its own units untouched: level 5, owned by Bitopia.
        Game.Do("click Map/B1", "call GameGUI MarkAll", "call GameGUI BuySelectedUnits", "call GameGUI HideTransactPanel", "call GameGUI BackToMap");
        Game.Do("click GameGUI/[x]overmap/townsContainer/T2", "click Map/B1");
        Assert.Equal("map-2", Map.Instance.gameObject.scene.name);
        Assert.Contains("level \"5\"", Row(1));
        Assert.Contains("owner \"Bitopia\"", Row(1));
        // Logging out while a town is open destroys the map and returns to Login.
        Game.Do("call GameGUI Logout");
        Assert.Null(Map.Instance);
        Assert.Null(Game.Find("Map"));
        Assert.True(Game.Shown("GameGUI/Login"));
    }
}
