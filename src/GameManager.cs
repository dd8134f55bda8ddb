/*
 * Runs one round-based match: Start restyles the scene from stored unlocks, wires the UI and, on
 * the first play of a session, freezes time behind a paged tutorial until StartGame resumes it.
 * Round wins arrive through FirstPlayerWin or SecondPlayerWin, which bump static counters and
 * start a slow-motion coroutine. That coroutine either reloads the scene for the next round or,
 * once a counter reaches _roundsToWin, slides in the game-over panel, awards coins and may show an
 * ad. The static fields carry meshes, materials, win counts and ad state across scene reloads,
 * because only the scene is rebuilt and static fields survive it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

/// <summary>
/// Expects one instance per match scene, with the named UI objects and tagged characters present
/// and active when Start runs, because GameObject.Find only returns active objects.
/// </summary>
public class GameManager : MonoBehaviour {

    /// <summary>
    /// Set from outside this class, these meshes and materials are copied onto "Mesh 1" and "Mesh
    /// 2" in Start.
    /// </summary>
    public static Mesh _player1_Mesh;
    public static Mesh _player2_Mesh;
    public static Material _player1_Material;
    public static Material _player2_Material;
    /// <summary>
    /// Stays true until StartGame clears it, so the tutorial appears only on the first match scene
    /// of an app session.
    /// </summary>
    public static bool _isFirstTime = true;
    /// <summary>
    /// Alternates the ad cycle between the plain video at 20 counted reloads and the rewarded video
    /// at 40.
    /// </summary>
    public static bool _isShowedNormalVideo;
    /// <summary>
    /// Set at the end of each round so GamePause ignores input during the slow-motion ending.
    /// </summary>
    [HideInInspector] public bool _isGameEnd;
    bool _playWithAi;

    /// <summary>
    /// Both counters are static so they survive the scene reload between rounds; only RestartLevel
    /// and ReturnToMenu reset them.
    /// </summary>
    public static int _roundsToWin;
    static int _player1_WinCount = 0;
    static int _player2_WinCount = 0;

    Text _player1_Text;
    Text _player2_Text;
    GameObject _gameOverBG;
    GameObject _gamePauseBG;
    GameObject _scoreBG;

    AudioSource _audioSource;
    public AudioClip[] _clips;

    GameObject[] _tutorialSlides;
	Text _pageNumText;
	int _currentTutorialSlide;
    /// <summary>
    /// Index of the slide currently shown; it is kept apart from _currentTutorialSlide so
    /// TutorialPage can hide the old slide after computing the new one.
    /// </summary>
    int _currentActiveSlide;

    GameObject _joystick1, _joystick2;
    GameObject _pauseButton;

    private void Start () {
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;

        if (GameObject.Find("Mesh 1") != null)
        {
            // Skips the swap when no mesh has been stored yet, leaving the scene's default models.
            if (_player1_Mesh != null || _player2_Mesh != null)
            {
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player1_Mesh;
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player1_Material;

                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player2_Mesh;
                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player2_Material;
            }
        }

        _player1_Text = GameObject.Find("ScoreBG/Player 1 Text").GetComponent<Text>();
        _player2_Text = GameObject.Find("ScoreBG/Player 2 Text").GetComponent<Text>();

        // Round counts carried over from the previous round are shown on the fresh scene.
        _player1_Text.text = _player1_WinCount.ToString();
        _player2_Text.text = _player2_WinCount.ToString();

		_audioSource = GetComponent<AudioSource>();
        _gameOverBG = GameObject.Find("GameOverBG");
        _gamePauseBG = GameObject.Find("PauseBG");
        _pauseButton = GameObject.Find("PauseButton");
        _scoreBG = GameObject.Find("ScoreBG");

        _joystick1 = GameObject.Find("JoystickWalk");
        // A missing second joystick means the opponent is computer-controlled; later branches use
        // this to skip the second joystick and choose the AI controller.
        if (GameObject.Find("JoystickWalk 2") == null)
            _playWithAi = true;
        else
            _joystick2 = GameObject.Find("JoystickWalk 2");

		// Slides are the children of TutorialSlides in hierarchy order; all but the first are
		// hidden so page one shows first.
		_tutorialSlides = new GameObject[GameObject.Find ("TutorialSprite/TutorialSlides").transform.childCount];
        for (int i = 0; i < GameObject.Find("TutorialSprite/TutorialSlides").transform.childCount; i++) {
            _tutorialSlides [i] = GameObject.Find ("TutorialSprite/TutorialSlides").transform.GetChild(i).gameObject;
            if (i != 0)
                _tutorialSlides [i].SetActive (false);
        }

		_pageNumText = GameObject.Find ("PageNumText").GetComponent<Text> ();
		_pageNumText.text = "1/" + _tutorialSlides.Length;

        if (_isFirstTime)
        {
            // SetUpdate(true) lets the looping fade run while Time.timeScale is 0; -1 loops with
            // Yoyo repeat it until the tween is killed.
            GameObject.Find("TutorialSprite/TapToPlayText").GetComponent<Text>().DOFade(0.1f, 0.7f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
            // Freezes gameplay until StartGame; joysticks and score labels are hidden meanwhile.
            Time.timeScale = 0;

            _player1_Text.gameObject.SetActive(false);
            _player2_Text.gameObject.SetActive(false);

            _joystick1.SetActive(false);
            if (GameObject.Find("JoystickWalk 2") != null)
                _joystick2.SetActive(false);

            if (GameObject.Find("MusicBG") != null)
                GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = 0.1f;
        }
        else
            GameObject.Find("TutorialSprite").SetActive(false);

        // The last four characters of the scene name are dropped, so every variant of a mode whose
        // name ends in the same four-character suffix shares one case below.
        switch (SceneManager.GetActiveScene().name.Substring(0, SceneManager.GetActiveScene().name.Length - 4)) {
            case "Tornado Mode":
                // Each case reads PlayerPrefs unlock flags, where 1 means unlocked, and turns
                // scene objects on or off to match.
                if (PlayerPrefs.GetInt("Drunk Viking Tornado") != 1)
                {
                    GameObject.Find("DrunkBot Right").SetActive(false);
                    GameObject.Find("DrunkBot Left").SetActive(false);
                }
                break;
            case "Sword Mode":
                // The second AudioSource in each character's hierarchy is the parent of the weapon
                // models; only one weapon is enabled, with Axe taking precedence over Spade, then
                // Saw, and Sword as the default.
                if (PlayerPrefs.GetInt("Axe Sword") == 1)
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Axe").gameObject.SetActive(true);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Axe").gameObject.SetActive(true);
                }
                else if (PlayerPrefs.GetInt("Spade Sword") == 1)
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Spade").gameObject.SetActive(true);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Spade").gameObject.SetActive(true);
                }
                else if (PlayerPrefs.GetInt("Saw Sword") == 1)
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Saw").gameObject.SetActive(true);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Saw").gameObject.SetActive(true);
                }
                else
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Sword").gameObject.SetActive(true);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Sword").gameObject.SetActive(true);
                }
                break;
            case "Snowballs Mode":
                // Hides whichever snowball model is not in use and sets SnowballScript's static
                // flag to match.
                if (PlayerPrefs.GetInt("Prickly Snowball Snowballs") == 1)
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentInChildren<SnowballScript>().transform.Find("Normal Snowball").gameObject.SetActive(false);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentInChildren<SnowballScript>().transform.Find("Normal Snowball").gameObject.SetActive(false);

                    SnowballScript._isPricklySnowball = true;
                }
                else
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponentInChildren<SnowballScript>().transform.Find("Prickly Snowball").gameObject.SetActive(false);
                    GameObject.FindGameObjectWithTag("Character 2").GetComponentInChildren<SnowballScript>().transform.Find("Prickly Snowball").gameObject.SetActive(false);

                    SnowballScript._isPricklySnowball = false;
                }
                break;
            case "CarWars Mode":
                if (PlayerPrefs.GetInt("Police Car CarWars") == 1)
                    GameObject.Find("Traffic").SetActive(false);
                else
                {
                    GameObject.Find("PoliceCar 1").SetActive(false);
                    GameObject.Find("PoliceCar 2").SetActive(false);
                }
                break;
            case "Trap Mode":
                // The PowerUp object stays active only when "Club Trap" is unlocked.
                if (PlayerPrefs.GetInt("Club Trap") != 1)
                    GameObject.Find("PowerUp").SetActive(false);
                break;
            case "Teleport Mode":
                if (PlayerPrefs.GetInt("Side Kick Teleport") == 1)
                {
                    // Character 2 carries the AI controller instead of the player controller when
                    // playing against the computer, so the pose name must be written to the
                    // matching component.
                    GameObject.FindGameObjectWithTag("Character 1").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "punchPose";
                    if (_playWithAi)
                        GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModeAIControllerScript>()._animAttackPoseName = "punchPose";
                    else
                        GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "punchPose";
                }
                else
                {
                    GameObject.FindGameObjectWithTag("Character 1").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "straightPose";
                    if (_playWithAi)
                        GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModeAIControllerScript>()._animAttackPoseName = "straightPose";
                    else
                        GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "straightPose";
                }
                break;
            case "Football Mode":
                // When this option is not unlocked, the Smoke and Teleport child objects are
                // switched on.
                if (PlayerPrefs.GetInt("Shadow Flux Football") != 1)
                {
                    GameObject.Find("Soccer Ball").transform.Find("Smoke").gameObject.SetActive(true);
                    GameObject.Find("Player 1 Root").transform.Find("Teleport").gameObject.SetActive(true);
                    GameObject.Find("Player 2 Root").transform.Find("Teleport").gameObject.SetActive(true);
                }
                break;
        }

        if (GameObject.Find("MusicBG") != null)
        {
            // Returning early when the match music is already set keeps it playing without
            // restarting across round reloads.
            if (GameObject.Find("MusicBG").GetComponent<AudioSource>().clip == _clips[2])
                return;

            GameObject.Find("MusicBG").GetComponent<AudioSource>().clip = _clips[2];
            GameObject.Find("MusicBG").GetComponent<AudioSource>().Play();
        }
	}

    /// <summary>
    /// Timing mixes clocks: the first wait is in scaled time, then slow motion begins, so later
    /// waits use real time to avoid being stretched five times at a 0.2 time scale.
    /// </summary>
    IEnumerator WaitForEndingSlowMo()
    {
        _pauseButton.SetActive(false);
        _isGameEnd = true;
        yield return new WaitForSeconds(0.2f);
        Time.timeScale = 0.2f;
        // Scaling the fixed step with timeScale keeps physics at 100 steps per real second: 0.002
        // s steps at 0.2 scale give 500 steps per game second, which is 100 per real second.
        Time.fixedDeltaTime = 0.01f * Time.timeScale;

        yield return new WaitForSecondsRealtime(1f);

        // The match ends only when a counter equals _roundsToWin exactly; otherwise the else
        // branch starts the next round.
        if (_player1_WinCount == _roundsToWin || _player2_WinCount == _roundsToWin)
        {
            if (PlayerPrefs.GetInt("noads") == 0)
            {
                // adsCounter is not reset after the plain video, so it keeps climbing; for example
                // at 20 the video plays and the flag is set, then at 40 the rewarded video plays
                // and both the counter and the flag reset.
                if (PlayerPrefs.GetInt("adsCounter") >= 20 && _isShowedNormalVideo == false)
                {
                    if (Advertisement.IsReady("video"))
                        Advertisement.Show("video");

                    _isShowedNormalVideo = true;
                } else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo == true)
                {
                    if (Advertisement.IsReady("rewardedVideo"))
                        Advertisement.Show("rewardedVideo");

                    PlayerPrefs.SetInt("adsCounter", 0);
                    _isShowedNormalVideo = false;
                }
            }

            _audioSource.volume = 1;
            _audioSource.PlayOneShot(_clips[0]);
            // Slides the joysticks off opposite sides; SetUpdate(true) keeps these tweens at
            // normal speed despite the slow-motion time scale.
            _joystick1.GetComponent<RectTransform>().DOAnchorPosX(-200, 0.5f).SetUpdate(true);
            if (!_playWithAi)
                _joystick2.GetComponent<RectTransform>().DOAnchorPosX(200, 0.5f).SetUpdate(true);

            yield return new WaitForSecondsRealtime(0.5f);
            _audioSource.PlayOneShot(_clips[0]);
            _scoreBG.GetComponent<RectTransform>().DOAnchorPosY(50, 0.5f).SetUpdate(true);

            yield return new WaitForSecondsRealtime(0.5f);
            _audioSource.PlayOneShot(_clips[1]);
            _gameOverBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1f).SetEase(Ease.OutCubic).SetUpdate(true);

            // Player 1 is named only with strictly more wins; any other result reads as Player 2.
            _gameOverBG.transform.Find("WinnerBG/WinnerText").GetComponent<Text>().text = _player1_WinCount > _player2_WinCount ? "Player 1 Win!" : "Player 2 Win";
            _gameOverBG.transform.Find("KillCountBG/ScoreText").GetComponent<Text>().text = _player1_WinCount.ToString() + " : " + _player2_WinCount.ToString();

            int money_Count;
            // Against the computer a human win pays ten per round needed and a loss pays a flat
            // 10; two-player matches pay four per round. With _roundsToWin = 3 that is 30, 10 or
            // 12.
            if (_playWithAi)
            {
                if (_player1_WinCount == _roundsToWin)
                    money_Count = _roundsToWin * 10;
                else
                    money_Count = 10;
            }
            else
                money_Count = _roundsToWin * 4;

            _gameOverBG.transform.Find("DollarBG/MoneyText").GetComponent<Text>().text = "+ " + money_Count.ToString();
            PlayerPrefs.SetInt("money", PlayerPrefs.GetInt("money") + money_Count);


            yield return new WaitForSecondsRealtime(0.3f);
            _audioSource.PlayOneShot(_clips[1]);
        }
        else
        {
            // Normal speed is restored before the 2-second pause, so that wait lasts about 2 real
            // seconds.
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.01f * Time.timeScale;
            yield return new WaitForSeconds(2f);

            // Each non-final round reload counts toward the ad thresholds checked above.
            PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    /// <summary>
    /// Called once the tutorial is dismissed; restores time and shows the controls and labels that
    /// Start hid. Music goes back up from the 0.1 used during the tutorial.
    /// </summary>
    public void StartGame()
    {
        _audioSource.PlayOneShot(_clips[3]);

        _isFirstTime = false;
        Time.timeScale = 1;
        GameObject.Find("TutorialSprite").SetActive(false);

        _joystick1.SetActive(true);
        if (!_playWithAi)
            _joystick2.SetActive(true);

        _player1_Text.gameObject.SetActive(true);
        _player2_Text.gameObject.SetActive(true);

        _pauseButton.SetActive(true);

        if (GameObject.Find("MusicBG") != null)
            GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = 0.4f;
    }

    /// <summary>
    /// Steps one slide forward or back with wraparound; with 3 slides, next from index 2 gives 3,
    /// which wraps to 0, and back from 0 gives -1, which wraps to 2.
    /// </summary>
    public void TutorialPage(bool isNextPage)
	{
        _audioSource.PlayOneShot(_clips[3]);

        _currentTutorialSlide += isNextPage ? 1 : -1;
		if (_currentTutorialSlide > _tutorialSlides.Length - 1)
			_currentTutorialSlide = 0;
		else if (_currentTutorialSlide < 0)
			_currentTutorialSlide = _tutorialSlides.Length - 1;

        _tutorialSlides [_currentActiveSlide].SetActive (false);
        _tutorialSlides [_currentTutorialSlide].SetActive (true);

        _currentActiveSlide = _currentTutorialSlide;

		// The page label is 1-based, so index 0 reads "1/3".
		_pageNumText.text = (_currentTutorialSlide + 1).ToString() + "/" + _tutorialSlides.Length;
	}

	/// <summary>
	/// Toggles pause using the pause button's visibility as the state: a visible button means
	/// running, a hidden one means paused. Nothing happens once _isGameEnd is set.
	/// </summary>
	public void GamePause()
	{
        _audioSource.PlayOneShot(_clips[3]);

        if (_pauseButton.activeInHierarchy && !_isGameEnd)
        {
            _audioSource.PlayOneShot(_clips[1]);

            // The panel tween uses unscaled time so it still animates after timeScale is set to 0
            // below.
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1f).SetEase(Ease.OutCubic).SetUpdate(true);
            _pauseButton.SetActive(false);
            _joystick1.SetActive(false);
            if (!_playWithAi)
                _joystick2.SetActive(false);

            Time.timeScale = 0;
        } else if (!_pauseButton.activeInHierarchy && !_isGameEnd)
        {
            _audioSource.PlayOneShot(_clips[4]);

            // Moves the pause panel back up to an anchored Y of 380 before play resumes.
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(380, 0.5f).SetEase(Ease.InCubic).SetUpdate(true);
            _pauseButton.SetActive(true);
            _joystick1.SetActive(true);
            if (!_playWithAi)
                _joystick2.SetActive(true);

            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Raises player one's static counter, refreshes its label and hands control to the ending
    /// coroutine, which decides between the next round and game over.
    /// </summary>
    public void FirstPlayerWin()
    {
        _player1_WinCount++;
        _player1_Text.text = _player1_WinCount.ToString();

        StartCoroutine(WaitForEndingSlowMo());
    }

    /// <summary>
    /// Mirrors FirstPlayerWin for player two.
    /// </summary>
    public void SecondPlayerWin()
    {
        _player2_WinCount++;
        _player2_Text.text = _player2_WinCount.ToString();

        StartCoroutine(WaitForEndingSlowMo());
    }

    /// <summary>
    /// Counts toward the ad thresholds, restores normal time and physics step, clears both round
    /// counters and reloads the same scene for a fresh match.
    /// </summary>
    public void RestartLevel()
	{
        PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);

        _audioSource.PlayOneShot(_clips[3]);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;

        _player1_WinCount = 0;
        _player2_WinCount = 0;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

    /// <summary>
    /// Restores time and clears the round counters so the next match starts at 0 : 0, but unlike
    /// RestartLevel it does not add to adsCounter.
    /// </summary>
    public void ReturnToMenu()
	{
        _audioSource.PlayOneShot(_clips[3]);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;

        _player1_WinCount = 0;
        _player2_WinCount = 0;
		SceneManager.LoadScene("Menu");
	}
}
