/*
 * Tests GameManager in the game-mode scenes: tutorial and start, per-mode unlocks read from
 * PlayerPrefs, pause, round flow, match end with coin rewards, and the advert cycle. Each test
 * starts with Load, which resets GameManager's static first-time flag, win counts and advert flag,
 * and can then set statics such as _roundsToWin before StartGame. Go reloads a scene without
 * clearing, so values kept in statics and PlayerPrefs can be checked across a reload.
 */
using UnityEngine;
using Xunit;
using static Play;

public class GameManagerTests
{
    /// <summary>
    /// Looked up on every access, so after a round reloads the scene it refers to the new scene's
    /// manager.
    /// </summary>
    static GameManager Game => Get<GameManager>("GameManager");

    static void WinRound(bool firstPlayer)
    {
        if (firstPlayer)
            Game.FirstPlayerWin();
        else
            Game.SecondPlayerWin();
        // Four seconds is long enough for the round-end slow motion and the reload or game-over
        // panel to finish, as the non-final round test shows at the 1 and 4 second marks.
        Wait(4);
    }

    [Fact]
    public void StartShowsTheTutorialOnTheFirstMatchOnlyAndStartGameResumes()
    {
        // Load sets _isFirstTime to true, so the tutorial shows and time stays frozen until
        // StartGame; the second player's joystick also stays hidden until then.
        Load("Snowballs Mode_PvP");
        Assert.True(Shown("TutorialSprite"));
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("JoystickWalk 2"));

        Game.StartGame();
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown("JoystickWalk 2"));
        // Go leaves the static flag as StartGame left it, so the second load skips the tutorial
        // and runs at full speed.
        Go("Snowballs Mode_PvP");
        Assert.False(Shown("TutorialSprite"));
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData("Tornado Mode_PvP", null, "DrunkBot Right", false)]
    [InlineData("Tornado Mode_PvP", "Drunk Viking Tornado", "DrunkBot Right", true)]
    [InlineData("Snowballs Mode_PvE", null, "Character 2/Hand/Prickly Snowball", false)]
    [InlineData("Snowballs Mode_PvE", "Prickly Snowball Snowballs", "Character 2/Hand/Normal Snowball", false)]
    [InlineData("Sword Mode_PvP", null, "Character 1/Weapons/Sword", true)]
    [InlineData("Sword Mode_PvP", "Spade Sword", "Character 2/Weapons/Spade", true)]
    [InlineData("CarWars Mode_PvE", null, "PoliceCar 1", false)]
    [InlineData("CarWars Mode_PvE", "Police Car CarWars", "Traffic", false)]
    [InlineData("Trap Mode_PvP", null, "PowerUp", false)]
    [InlineData("Football Mode_PvE", null, "Soccer Ball/Smoke", true)]
    [InlineData("Football Mode_PvE", "Shadow Flux Football", "Player 1 Root/Teleport", false)]
    public void StartAppliesTheModesUnlocks(string scene, string unlock, string path, bool shown)
    {
        // Loading Menu first clears PlayerPrefs, so only the one unlock key in each row is set
        // when Go opens the mode scene.
        Load("Menu");
        if (unlock != null)
            PlayerPrefs.SetInt(unlock, 1);
        Go(scene);
        Assert.Equal(shown, Shown(path));
    }

    [Theory]
    [InlineData("Teleport Mode_PvE", null, "straightPose")]
    [InlineData("Teleport Mode_PvE", "Side Kick Teleport", "punchPose")]
    [InlineData("Teleport Mode_PvP", "Side Kick Teleport", "punchPose")]
    public void StartGivesBothTeleportControllersThePose(string scene, string unlock, string pose)
    {
        Load("Menu");
        if (unlock != null)
            PlayerPrefs.SetInt(unlock, 1);
        Go(scene);
        Assert.Equal(pose, Get<TeleportModePlayerControllerScript>("Character 1")._animAttackPoseName);
        // In PvE the second character has the AI controller, so the pose is read from that
        // controller type.
        Assert.Equal(pose, scene.EndsWith("PvE") ? Get<TeleportModeAIControllerScript>("Character 2")._animAttackPoseName
                                                 : Get<TeleportModePlayerControllerScript>("Character 2")._animAttackPoseName);
    }

    [Fact]
    public void TutorialPagingWrapsBothWaysWithAOneBasedLabel()
    {
        Load("Snowballs Mode_PvP");
        // Going back from page 1 wraps to the last of three slides, and going forward from page 3
        // wraps to page 1; the label is one-based.
        Game.TutorialPage(false);
        Assert.Equal("3/3", Text("PageNumText"));
        Assert.True(Shown("TutorialSprite/TutorialSlides/Slide 3"));
        Assert.False(Shown("TutorialSprite/TutorialSlides/Slide 1"));
        Game.TutorialPage(true);
        Assert.Equal("1/3", Text("PageNumText"));
        Game.TutorialPage(true);
        Assert.Equal("2/3", Text("PageNumText"));
        Assert.False(Shown("TutorialSprite/TutorialSlides/Slide 1"));
    }

    [Fact]
    public void GamePauseTogglesAndIsIgnoredOnceTheGameHasEnded()
    {
        Load("Snowballs Mode_PvP");
        Game.StartGame();
        Game.GamePause();
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("PauseButton"));
        Wait(1);
        // After one second the pause panel has slid to y 0.
        Assert.Equal(0, Get<RectTransform>("PauseBG").anchoredPosition.y);
        Game.GamePause();
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown("JoystickWalk"));

        // After a win the game counts as ended, so GamePause leaves the time scale and the
        // joystick untouched.
        Game.FirstPlayerWin();
        Game.GamePause();
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown("JoystickWalk"));
    }

    [Fact]
    public void ANonFinalRoundReloadsTheSceneKeepsTheScoreAndCountsAnAd()
    {
        Load("Snowballs Mode_PvP");
        // Set before StartGame so that a single win does not end the match.
        GameManager._roundsToWin = 3;
        Game.StartGame();
        GameManager before = Game;
        Game.SecondPlayerWin();
        Wait(1);
        Assert.Equal(0.2f, Time.timeScale);
        Wait(3);
        // The scene was reloaded, so the manager is a new instance, yet the scores survive through
        // the static win counts. The reload adds one to adsCounter and pays no money.
        Assert.NotSame(before, Game);
        Assert.Equal("Snowballs Mode_PvP", Scene);
        Assert.Equal("0", Text("ScoreBG/Player 1 Text"));
        Assert.Equal("1", Text("ScoreBG/Player 2 Text"));
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
    }

    [Theory]
    [InlineData("PvP", true, "Player 1 Win!", "+ 12")]
    [InlineData("PvP", false, "Player 2 Win", "+ 12")]
    [InlineData("PvE", true, "Player 1 Win!", "+ 30")]
    [InlineData("PvE", false, "Player 2 Win", "+ 10")]
    public void TheMatchEndsAtRoundsToWinAndPaysCoins(string side, bool firstPlayer, string winner, string coins)
    {
        Load("Snowballs Mode_" + side);
        // The starting balance of 5 shows that the reward is added, not assigned.
        PlayerPrefs.SetInt("money", 5);
        GameManager._roundsToWin = 3;
        Game.StartGame();
        WinRound(firstPlayer);
        WinRound(firstPlayer);
        WinRound(firstPlayer);
        Assert.Equal(winner, Text("GameOverBG/WinnerBG/WinnerText"));
        Assert.Equal(firstPlayer ? "3 : 0" : "0 : 3", Text("GameOverBG/KillCountBG/ScoreText"));
        // PvP pays 12 to either winner; PvE pays 30 when player 1 wins and 10 when player 2 wins.
        Assert.Equal(coins, Text("GameOverBG/DollarBG/MoneyText"));
        // "+ 12".Substring(2) gives "12", so money must reach 5 + 12 = 17.
        Assert.Equal(5 + int.Parse(coins.Substring(2)), PlayerPrefs.GetInt("money"));
        Assert.Equal(0, Get<RectTransform>("GameOverBG").anchoredPosition.y);
        Assert.False(Shown("PauseButton"));
    }

    [Theory]
    [InlineData(0, 19, false, "", 19)]
    [InlineData(0, 20, false, "video", 20)]
    [InlineData(0, 39, true, "", 39)]
    [InlineData(0, 40, true, "rewardedVideo", 0)]
    [InlineData(1, 40, false, "", 40)]
    public void TheAdCycleAtTheMatchEnd(int noads, int adsCounter, bool normalShown, string ad, int counterAfter)
    {
        Load("Snowballs Mode_PvE");
        PlayerPrefs.SetInt("noads", noads);
        PlayerPrefs.SetInt("adsCounter", adsCounter);
        GameManager._isShowedNormalVideo = normalShown;
        // With one round to win, the first win ends the match, so the advert logic runs once.
        GameManager._roundsToWin = 1;
        Game.StartGame();
        string log = Log(() => WinRound(true));
        // The ad shown is read from the captured console; the rewarded video is checked first so
        // it is reported ahead of a plain video.
        Assert.Equal(ad, log.Contains("Advertisement shown: rewardedVideo") ? "rewardedVideo" : log.Contains("Advertisement shown: video") ? "video" : "");
        // The rows show that a plain video plays at 20 when none has been shown yet, that a
        // rewarded video plays at 40 after one has been shown and resets the counter to 0, and
        // that noads 1 blocks both.
        Assert.Equal(counterAfter, PlayerPrefs.GetInt("adsCounter"));
    }

    [Fact]
    public void RestartLevelAndReturnToMenuResetTheCounters()
    {
        Load("Snowballs Mode_PvP");
        GameManager._roundsToWin = 3;
        Game.StartGame();
        WinRound(true);
        // The first round's reload left adsCounter at 1 and RestartLevel brings it to 2 while
        // clearing the score.
        Game.RestartLevel();
        Frame();
        Assert.Equal("0", Text("ScoreBG/Player 1 Text"));
        Assert.Equal(2, PlayerPrefs.GetInt("adsCounter"));

        WinRound(false);
        // After another reloading round, returning to the menu leaves adsCounter at 3 and clears
        // the win counts, so re-entering the mode shows 0 for player 2.
        Game.ReturnToMenu();
        Frame();
        Assert.Equal("Menu", Scene);
        Assert.Equal(3, PlayerPrefs.GetInt("adsCounter"));
        Go("Snowballs Mode_PvP");
        Assert.Equal("0", Text("ScoreBG/Player 2 Text"));
    }
}
