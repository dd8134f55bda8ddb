/*
 * Tests the main menu scene through two components on the "Menu" object: MenuEditorManager, which
 * manages the custom-level list stored in PlayerPrefs, and MenuNetworkManager, which lists,
 * creates and joins matches and moves both players through character selection into a scene.
 * Helpers read and click scroll-view rows by the name of their Text children, and they create
 * rival matches with a separate NetworkMatch so the menu sees rooms it did not make. Timed menu
 * transitions are advanced with Wait, and scene changes are checked through the active scene name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class MenuTests
{
    /// <summary>
    /// Both properties resolve to the same "Menu" object on every access.
    /// </summary>
    static MenuEditorManager EditorMenu => Get<MenuEditorManager>("Menu");
    static MenuNetworkManager Lobby => Get<MenuNetworkManager>("Menu");

    /// <summary>
    /// Collects the texts of every Text named label under the panel's content, in hierarchy order,
    /// which is also the row order.
    /// </summary>
    static string[] Rows(string panel, string label) =>
        Find(panel + "/Scroll View/Viewport/Content").GetComponentsInChildren<Text>().Where(t => t.name == label).Select(t => t.text).ToArray();

    /// <summary>
    /// Finds the row whose label text matches, goes up to that row and clicks the first Button
    /// under it.
    /// </summary>
    static void Click(string panel, string label, string text) =>
        Find(panel + "/Scroll View/Viewport/Content").GetComponentsInChildren<Text>().First(t => t.name == label && t.text == text)
            .transform.parent.gameObject.GetComponentInChildren<Button>().onClick.Invoke();

    /// <summary>
    /// Each level row is itself a Button with a LevelName child; the first row whose name matches
    /// is clicked.
    /// </summary>
    static void RowClick(string level) =>
        Find("EditorBG/Scroll View/Viewport/Content").GetComponentsInChildren<Button>().First(b => b.transform.Find("LevelName").GetComponent<Text>().text == level).onClick.Invoke();

    static void CreateLevels(params string[] names)
    {
        // The editor menu is opened once; each name is then typed into the same input field and
        // submitted.
        EditorMenu.OpenEditorMenu();
        foreach (string name in names)
        {
            Get<InputField>("EditorBG/CreateLevelBG/LevelNameImage/InputField").text = name;
            EditorMenu.CreateLevel();
        }
    }

    static void OtherPlayerCreates(string name, int bet) =>
        new UnityEngine.Networking.Match.NetworkMatch().CreateMatch(name, 2, true, "", "", "", bet, 0, (ok, info, match) => { });

    static void HostMine()
    {
        Load("Menu");
        Lobby.ConnectToServer();
        Get<InputField>("RoomsBG/RoomNameInput").text = "Mine";
        Get<InputField>("RoomsBG/RoomBetInput").text = "20";
        Lobby.CreateRoom();
    }

    static void BothReady()
    {
        Lobby.SetReadyAndCheck(1);
        Lobby.SetReadyAndCheck(2);
        // Both ready calls are made first, then four seconds let the countdown load the chosen
        // scene.
        Wait(4);
    }

    [Fact]
    public void CreateLevelRefusesAnEmptyOrDuplicateNameAndListsTheRest()
    {
        Load("Menu");
        // Of four attempts, the empty name and the second "Arena" are refused, leaving two levels
        // at indexes 0 and 1.
        CreateLevels("Arena", "", "Arena", "Yard");
        Assert.Equal(2, PlayerPrefs.GetInt("LevelsCount"));
        Assert.Equal("Yard", PlayerPrefs.GetString("LevelName 1"));
        // The creation date is stored as yyyy-MM-dd, so this check depends on the test not
        // crossing midnight.
        Assert.Equal(System.DateTime.Now.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("LevelDate 1"));
        Assert.Equal(new[] { "Arena", "Yard" }, Rows("EditorBG", "LevelName"));
    }

    [Fact]
    public void OpenEditorMenuRebuildsTheRowsWithoutDuplicatesAndCloses()
    {
        Load("Menu");
        CreateLevels("Arena", "Yard");
        // Each open followed by a frame rebuilds the list, so reopening must replace the rows, not
        // append to them; the name input is also left empty, so its placeholder shows.
        EditorMenu.OpenEditorMenu();
        Frame();
        EditorMenu.OpenEditorMenu();
        Frame();
        Assert.Equal(new[] { "Arena", "Yard" }, Rows("EditorBG", "LevelName"));
        Assert.True(Get<Text>("EditorBG/CreateLevelBG/LevelNameImage/InputField/Placeholder").enabled);
        EditorMenu.CloseEditorMenu();
        Assert.False(Shown("EditorBG"));
    }

    [Fact]
    public void DeleteLevelShiftsLaterLevelsDownAndDropsItsKeys()
    {
        Load("Menu");
        CreateLevels("Arena", "Yard", "Pond");
        PlayerPrefs.SetInt("Yard Tree Count", 2);
        PlayerPrefs.SetInt("Yard Tree PosX 0", 7);
        PlayerPrefs.SetInt("Yard Tree RotY 1", 45);
        // With no level selected, DeleteLevel changes nothing and the count stays at 3.
        EditorMenu.DeleteLevel();
        Assert.Equal(3, PlayerPrefs.GetInt("LevelsCount"));
        RowClick("Yard");
        // The selected row, at index 1, becomes non-interactive.
        Assert.False(Find("EditorBG/Scroll View/Viewport/Content").GetComponentsInChildren<Button>()[1].interactable);
        // Deleting "Yard" moves "Pond" from index 2 to 1 and clears every key stored under Yard's
        // layout, including both a position and a rotation entry.
        EditorMenu.DeleteLevel();
        Frame();
        Assert.Equal(2, PlayerPrefs.GetInt("LevelsCount"));
        Assert.Equal("Pond", PlayerPrefs.GetString("LevelName 1"));
        Assert.Equal(0, PlayerPrefs.GetInt("Yard Tree Count"));
        Assert.Equal(0, PlayerPrefs.GetInt("Yard Tree PosX 0"));
        Assert.Equal(0, PlayerPrefs.GetInt("Yard Tree RotY 1"));
        Assert.Equal(new[] { "Arena", "Pond" }, Rows("EditorBG", "LevelName"));
        // After the delete nothing is selected, so both calls are expected to do nothing, and
        // _levelName is not set to the deleted name.
        EditorMenu.DeleteLevel();
        EditorMenu.PlayLevel();
        Assert.Equal(2, PlayerPrefs.GetInt("LevelsCount"));
        Assert.NotEqual("Yard", EditorManagerScript._levelName);
    }

    [Fact]
    public void AnEditorLevelGoesThroughCharacterSelectionIntoItsLayout()
    {
        Load("Menu");
        CreateLevels("Arena");
        PlayerPrefs.SetInt("Arena Tree Count", 1);
        PlayerPrefs.SetInt("Arena Tree PosX 0", 5);
        RowClick("Arena");
        EditorMenu.PlayLevel();
        // Playing an editor level first goes through character selection: after 3.5 seconds the
        // characters stand at y 0 and the money label is faded out.
        Wait(3.5f);
        Assert.False(Shown("EditorBG"));
        Assert.Equal("characterSelection", Get<MenuManager>("Menu")._menuName);
        Assert.Equal(0, Find("Menu/Character 1").transform.position.y);
        Assert.Equal(0, Get<Text>("MoneyBG/MoneyText").color.a);
        BothReady();
        // Once both players are ready, the editor scene loads with the chosen level name, and the
        // seeded tree appears at x 5.
        Assert.Equal("Level Editor_PvP", Scene);
        Assert.Equal("Arena", EditorManagerScript._levelName);
        Assert.Equal(5, Find("Tree").transform.position.x);
    }

    [Fact]
    public void ALobbyGameLoadsTheMatchOnceWithItsRoundsToWin()
    {
        Load("Menu", "Tornado Mode", "PvP");
        Lobby.DisableWaitBG();
        Wait(3.5f);
        // With only one player ready, the scene does not change.
        Lobby.SetReadyAndCheck(1);
        Assert.Equal("Menu", Scene);
        // A repeated ready call for player 2 must not start a second load; the log shows exactly
        // one "Analytics Game Start" line.
        string log = Log(() => { Lobby.SetReadyAndCheck(2); Lobby.SetReadyAndCheck(2); Wait(4); });
        Assert.Equal("Tornado Mode_PvP", Scene);
        // A lobby match is expected to set three rounds to win.
        Assert.Equal(3, GameManager._roundsToWin);
        Assert.Single(log.Split('\n'), line => line.StartsWith("Analytics Game Start"));
    }

    [Fact]
    public void LeaveCharacterSelectionHidesTheCharactersAndShowsMoney()
    {
        Load("Menu");
        Lobby.DisableWaitBG();
        Wait(3.5f);
        Lobby.SetReadyAndCheck(1);
        // Leaving selection shows the leave panel, drops the characters to y -10, shows the money
        // again and returns the menu to "mainMenu"; a later ready call loads nothing.
        Lobby.LeaveCharacterSelection();
        Wait(3);
        Assert.True(Shown("LeaveBG"));
        Assert.Equal(-10, Find("Menu/Character 2").transform.position.y);
        Assert.Equal(1, Get<Text>("MoneyBG/MoneyText").color.a);
        Assert.Equal("mainMenu", Get<MenuManager>("Menu")._menuName);
        Lobby.SetReadyAndCheck(2);
        Wait(4);
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void BackingOutOfAnEditorLevelLetsALobbyGameLoadTheModesMatch()
    {
        Load("Menu", "Football Mode");
        CreateLevels("Arena");
        RowClick("Arena");
        EditorMenu.PlayLevel();
        Wait(3.5f);
        // Backing out of an editor level must clear that choice, so the next lobby game loads the
        // mode passed to Load and logs it as the chosen level.
        Lobby.LeaveCharacterSelection();
        Wait(2.5f);
        Lobby.DisableLeaveBG();
        Lobby.DisableWaitBG();
        Wait(3.5f);
        string log = Log(BothReady);
        Assert.Equal("Football Mode_PvP", Scene);
        Assert.Contains("Chosen level=Football Mode", log);
    }

    [Fact]
    public void TheRoomsPanelListsOtherPlayersMatchesWithTheirBets()
    {
        Load("Menu");
        // Rooms created by other players show in creation order, each with its bet.
        OtherPlayerCreates("Ice", 50);
        OtherPlayerCreates("Fire", 500);
        Lobby.ConnectToServer();
        Assert.Equal(new[] { "Ice", "Fire" }, Rows("RoomsBG", "RoomName"));
        Assert.Equal(new[] { "50", "500" }, Rows("RoomsBG", "BetCount"));
        OtherPlayerCreates("Snow", 5);
        // RefreshRooms plus a frame appends the newly created room.
        Lobby.RefreshRooms();
        Frame();
        Assert.Equal(new[] { "Ice", "Fire", "Snow" }, Rows("RoomsBG", "RoomName"));
    }

    [Theory]
    [InlineData("Ice", true)]
    [InlineData("Fire", false)]
    [InlineData("Even", true)]
    public void ChoosingARoomAllowsPlayOnlyForABetWithinTheMoney(string room, bool playable)
    {
        Load("Menu");
        // With 100 money, a bet of 50 or exactly 100 allows play and 500 does not, so the limit
        // includes equality.
        PlayerPrefs.SetInt("money", 100);
        OtherPlayerCreates("Ice", 50);
        OtherPlayerCreates("Fire", 500);
        OtherPlayerCreates("Even", 100);
        Lobby.ConnectToServer();
        Click("RoomsBG", "RoomName", room);
        Assert.Equal(playable, Get<Button>("RoomsBG/PlayButton").interactable);
    }

    [Theory]
    [InlineData("900", "100")]
    [InlineData("60", "60")]
    public void CheckCashClampsTheBetToTheMoney(string typed, string kept)
    {
        Load("Menu");
        PlayerPrefs.SetInt("money", 100);
        Lobby.ConnectToServer();
        InputField bet = Get<InputField>("RoomsBG/RoomBetInput");
        bet.text = typed;
        // A typed bet above the balance is replaced with the balance; a lower bet is kept.
        Lobby.CheckCash(bet);
        Assert.Equal(kept, bet.text);
    }

    [Fact]
    public void JoiningAMatchWithOnePlayerOpensCharacterSelection()
    {
        Load("Menu");
        OtherPlayerCreates("Ice", 50);
        Lobby.ConnectToServer();
        Click("RoomsBG", "RoomName", "Ice");
        // Joining a one-player match brings it to two players, hides the room and wait panels, and
        // after 3.5 seconds reaches character selection.
        Lobby.JoinRoom();
        Assert.Equal(2, Lobby.numPlayers);
        Assert.False(Shown("RoomsBG"));
        Assert.False(Shown("WaitBG"));
        Wait(3.5f);
        Assert.Equal("characterSelection", Get<MenuManager>("Menu")._menuName);
    }

    [Fact]
    public void ACreatedRoomWaitsForASecondPlayerAndLeavingDropsIt()
    {
        HostMine();
        Lobby.RefreshRooms();
        Frame();
        // The host's own room is listed with its bet, and the host waits alone with one player.
        Assert.Equal(new[] { "20" }, Rows("RoomsBG", "BetCount"));
        Assert.True(Shown("WaitBG"));
        Assert.Equal(1, Lobby.numPlayers);

        // A second client joins by the host's networkId; that join alone is expected to close both
        // panels.
        new UnityEngine.Networking.Match.NetworkMatch().JoinMatch(Lobby.matchInfo.networkId, "", "", "", 0, 0, (ok, info, match) => { });
        Assert.False(Shown("WaitBG"));
        Assert.False(Shown("RoomsBG"));

        // After the host leaves and reconnects, the room is still listed with one player left.
        Lobby.LeaveRoom();
        Lobby.ConnectToServer();
        Lobby.RefreshRooms();
        Frame();
        Assert.Equal(new[] { "Mine" }, Rows("RoomsBG", "RoomName"));
        Assert.Equal(1, UnityEngine.Networking.Match.NetworkMatch.rooms[0].players.Count);
    }

    [Fact]
    public void ALeftEmptyMatchIsGoneFromTheListAndCancelWaitingHidesTheWait()
    {
        HostMine();
        // Cancelling only hides the wait panel; once the host then leaves its empty room, the room
        // disappears from the list after refreshing.
        Lobby.CancelWaiting();
        Assert.False(Shown("WaitBG"));
        Lobby.LeaveRoom();
        Lobby.RefreshRooms();
        Lobby.RefreshRooms();
        Frame();
        Assert.Empty(Rows("RoomsBG", "RoomName"));
    }

    [Fact]
    public void BackToMenuMovesTheCameraToTheTopViewAndClosesThePanels()
    {
        Load("Menu");
        Lobby.ConnectToServer();
        Lobby.DisableRoomsBG();
        Assert.False(Shown("RoomsBG"));
        // After 0.6 seconds the camera has moved to the top view at (2, 11, -5), with its far clip
        // plane set to 30.
        Wait(0.6f);
        Assert.Equal(new Vector3(2, 11, -5).ToString(), Camera.main.transform.position.ToString());
        Assert.Equal(30, Camera.main.farClipPlane);
        Lobby.LeaveCharacterSelection();
        Lobby.DisableLeaveBG();
        Assert.False(Shown("LeaveBG"));
    }
}
