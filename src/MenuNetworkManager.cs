/*
 * Drives the online lobby menu on top of Unity's legacy matchmaker: players list, create, choose
 * and join two-player matches, then move into an animated character-selection stage and load the
 * game scene. Room rows are built from match list callbacks, and the room bet travels inside each
 * match's Elo score field. Entering a room, from either the client or the server side, ends in
 * CheckPlayers, which starts character selection once two players are present. Ready clicks mark
 * each side by sprite colour, and the first moment both are ready starts the scene load. The
 * static _leaveLobby flag is shared by every instance and makes the next lobby refresh be skipped
 * once.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class MenuNetworkManager : NetworkLobbyManager
{
    // Lobby UI references
    public GameObject       _room;
    public GameObject       _waitBG;
    public GameObject       _roomsBG;
    public GameObject       _leaveBG;
    public Text             _roomName;
    public Text             _roomRounds;
    public Text             _roomBet;
    /// <summary>
    /// Set by LeaveRoom, LeaveCharacterSelection and the game start; OnJoinedLobby clears it and
    /// returns without listing, so only one refresh is suppressed. Being static, it keeps its value
    /// across scene loads.
    /// </summary>
    private static bool     _leaveLobby = false;
    /// <summary>
    /// Guards SetReadyAndCheck so the start coroutine runs only once, even if ready events keep
    /// arriving.
    /// </summary>
    private bool            _isGameStarting;

    // Manager & Controller References
    private MenuManager         _menuManager;
    private string              _lobbyRoomName;
    private Button              _currentBtn;

    private void Start()
    {
        _menuManager = GetComponent<MenuManager>();      
    }

    // Showing rooms background
    public void ConnectToServer()
    {
        _roomsBG.SetActive(true);    
        // StartMatchMaker has to run before OnJoinedLobby, because the listing call goes through
        // matchMaker.
        StartMatchMaker();
        OnJoinedLobby();
    }

    public void RefreshRooms()
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        OnJoinedLobby();
    }

    // Clearing and listing rooms after pressing "PLAY" on home or "REFRESH" on room background
    public virtual void OnJoinedLobby()
    {
        if (_leaveLobby)
        {
            _leaveLobby = false;
            return;
        }

        _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = false;

        // Old rows are removed before relisting so a refresh does not duplicate entries. Destroy
        // is deferred to the end of the frame, so childCount and the indices stay stable during
        // the loop.
        if(GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.childCount > 0)
        {
            for (int i = 0; i < GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.childCount; i++)
            {
                if (GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.GetChild(i).name == "Room")
                {
                    Destroy(GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.GetChild(i).gameObject);
                }
            }
        }

        // Requests page 0 with up to 20 matches, no name filter, private matches excluded, Elo 0
        // and domain 0; the rows are built in OnMatchList.
        matchMaker.ListMatches(0, 20, "", false, 0, 0, OnMatchList);
    }

    // Listing rooms: one row a match, its bet carried as the match's Elo score
    public override void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList)
    {
        // The base call keeps the inherited matches list, which JoinRoom searches by name.
        base.OnMatchList(success, extendedInfo, matchList);
        foreach (MatchInfoSnapshot match in matchList)
        {
            GameObject room = Instantiate(_room, _roomsBG.transform.Find("Scroll View/Viewport/Content"));
            room.name = "Room";
            room.GetComponent<Button>().onClick.AddListener(delegate { ChooseRoom(room.GetComponent<Button>()); });
            room.transform.Find("RoomName").GetComponent<Text>().text = match.name;
            // For example, a room created with bet 50 is listed with the text "50".
            room.transform.Find("DollarImage/BetCount").GetComponent<Text>().text = match.averageEloScore.ToString();
        }
    }

    // Creation of lobby room on "CREATE ROOM" button
    public void CreateRoom()
    {
        StartMatchMaker();
        // The bet is passed as the match Elo score; input that does not parse, such as an empty
        // field, creates a room with bet 0. The match allows two players and is advertised with no
        // password.
        matchMaker.CreateMatch(_roomName.text, 2, true, "", "", "", int.TryParse(_roomBet.text, out int bet) ? bet : 0, 0, OnMatchCreate);
        _waitBG.SetActive(true);
    }  

    // Choosing room for joining
    public void ChooseRoom(Button btn)
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);

        // Re-enables the previously chosen row so only one row appears selected at a time.
        if (_currentBtn != null)
        {
            _currentBtn.interactable = true;
        }
        btn.interactable = false;
        _lobbyRoomName = btn.transform.Find("RoomName").GetComponent<Text>().text;
        _currentBtn = btn;

        // Play is enabled only when the player can cover the bet: with bet 100 and money 80 the
        // button stays disabled, and with bet 80 it is enabled.
        if (int.Parse(btn.transform.Find("DollarImage/BetCount").GetComponent<Text>().text)
            <= PlayerPrefs.GetInt("money"))
        {
            _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = true;
        }
        else
        {
            _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = false;
        }
    }

    public void JoinRoom()
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        // Looks up the network id by the stored room name, so when several rooms share a name the
        // first one in the list is joined.
        matchMaker.JoinMatch(matches.Find(match => match.name == _lobbyRoomName).networkId, "", "", "", 0, 0, OnMatchJoined);
    }

    // Called when this player is in a match and whenever another player joins it
    public virtual void OnJoinedRoom()
    {
        CheckPlayers();
    }

    public override void OnLobbyClientEnter()
    {
        OnJoinedRoom();
    }

    /// <summary>
    /// Runs on the host each time a connection arrives, so the host also reaches CheckPlayers when
    /// the second player joins.
    /// </summary>
    public override void OnLobbyServerConnect(NetworkConnection conn)
    {
        OnJoinedRoom();
    }

    // Enabling PlaceHolder after departing of  Chat Input Field
    public void EnablePlaceHolder(Text text)
    {
        text.color = new Color(170f / 255f, 170f / 255f, 170f / 255f, 1f);
        text.enabled = true;
    }

    // Not allow input on RoomBet Input Field greater than current Cash
    public void CheckCash(InputField cashText)
    {
        // Clamps the bet to the current money: with money 300, typing 500 resets the field to 300.
        // Text that does not parse is left as it is.
        if (int.TryParse(cashText.text, out int bet) && bet > PlayerPrefs.GetInt("money"))
        {
            // Writes to the InputField that is the parent of _roomBet rather than to the field
            // passed in.
            _roomBet.transform.parent.GetComponent<InputField>().text=PlayerPrefs.GetInt("money").ToString();

        }
    }

    public void DisableRoomsBG()
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        _roomsBG.SetActive(false);
        // Both 0.5 s tweens share one ease, and ChangeFarPlane runs only after the move finishes.
        _menuManager._cameraTransform.DOMove(new Vector3(2f, 11, -5f), 0.5f).SetEase(Ease.InOutBack).OnComplete(_menuManager.ChangeFarPlane);
        _menuManager._cameraTransform.DORotate(new Vector3(80f, -90f, 0f), 0.5f).SetEase(Ease.InOutBack);
    }

    public void DisableLeaveBG()
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        _leaveBG.SetActive(false);
    }

    public void CancelWaiting()
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);

        _waitBG.SetActive(false);
    }

    public void LeaveRoom()
    {
        _leaveLobby = true;
        // Setting the flag first makes the lobby refresh that follows the drop be skipped.
        matchMaker.DropConnection(matchInfo.networkId, matchInfo.nodeId, 0, OnDropConnection);
    }

    public void CheckPlayers()
    {
        // Only a full two-player room moves on to character selection; with one player the wait
        // panel stays up.
        if (numPlayers == 2)
        {
            DisableWaitBG();
        }
    }

    public void DisableWaitBG()
    {
        _waitBG.SetActive(false);
        _roomsBG.SetActive(false);
        StartCoroutine(ShowCharacterForSelectionNetwork());
    }

    public void LeaveCharacterSelection()
    {
        _leaveLobby = true;
        _leaveBG.SetActive(true);
        StartCoroutine(_menuManager.HideCharacterForSelection());
    }

    public void SetReadyAndCheck(int playerID)
    {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[2]);
        // Any id other than 1 is treated as player 2.
        if (playerID == 1)
        {
            transform.Find("Character 1/ReadyButton").GetComponent<SpriteRenderer>().color = Color.white;
            transform.Find("Character 1/NotReadyButton").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
        }

        else
        {
            transform.Find("Character 2/ReadyButton").GetComponent<SpriteRenderer>().color = Color.white;
            transform.Find("Character 2/NotReadyButton").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
        }

        // Readiness is read back from the ReadyButton colours, so the game starts only when both
        // sprites are exactly white.
        if (!_isGameStarting
            && transform.Find("Character 1/ReadyButton").GetComponent<SpriteRenderer>().color == Color.white
            && transform.Find("Character 2/ReadyButton").GetComponent<SpriteRenderer>().color == Color.white)
        {
            _isGameStarting = true;
            StartCoroutine(WaitForGameStartNetwork());
        }
    }

    /// <summary>
    /// Timeline: the money UI fades over 0.5 s; at 1 s the portal plays and both characters rise
    /// over 2 s, with their buttons fading in at 3 s; at 2 s the car gets its FSM event; at 3 s its
    /// sound starts and the menu state becomes character selection.
    /// </summary>
    public IEnumerator ShowCharacterForSelectionNetwork()
    {
        _menuManager._moneyText.GetComponent<Text>().DOFade(0, 0.5f);
        _menuManager._moneyText.transform.parent.GetComponent<Image>().DOFade(0, 0.5f);
        _menuManager._moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(0, 0.5f);

        yield return new WaitForSeconds(1f);

        transform.Find("Portal").GetComponent<ParticleSystem>().Play(true);
        transform.Find("Portal").GetComponent<AudioSource>().Play();
        _menuManager._character_1.DOMoveY(0, 2f).SetEase(Ease.InOutBack);
        _menuManager._character_2.DOMoveY(0, 2f).SetEase(Ease.InOutBack);
        transform.Find("Character 1/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(1, 0.3f).SetDelay(2f);
        transform.Find("Character 2/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(1, 0.3f).SetDelay(2f);
        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(1, 0.3f).SetDelay(2f);

        yield return new WaitForSeconds(1f);

        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("RIDE TO CHARACTERS");

        yield return new WaitForSeconds(1f);

        transform.Find("PlayCar").GetComponent<AudioSource>().Play();
        _menuManager._menuName = "characterSelection";
    }

    public IEnumerator WaitForGameStartNetwork()
    {

        if(GameObject.Find("AdsBanner") != null)
        {
            GameObject.Find("AdsBanner").SetActive(false);
        }

        // The 2 s camera move runs alongside the waits below, so the door opens while the camera
        // is still moving.
        _menuManager._cameraTransform.DOMove(new Vector3(3f, 1.5f, -8), 2f).SetEase(Ease.InOutBack);

        yield return new WaitForSeconds(1f);

        transform.Find("Character 1/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 1/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 1/CharacterType Text").gameObject.SetActive(false);
        transform.Find("Character 2/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 2/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 2/CharacterType Text").gameObject.SetActive(false);
        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("OPEN DOOR");

        yield return new WaitForSeconds(1.5f);

        Analytics.CustomEvent("Game Start", new Dictionary<string, object>
        {
            {"Chosen level", _menuManager._playModeName.text},
            {"PvP or PvE", _menuManager._gameMode },
            {"Rounds", _menuManager._roundCountText.text },
            {"Quality Level", QualitySettings.GetQualityLevel().ToString() }
            
        });

        // Stops the lobby refresh from running when the scene changes.
        _leaveLobby = true;
        // Stores the parsed round count in a static field so it survives the scene load.
        GameManager._roundsToWin = int.Parse(_menuManager._roundCountText.text);
        // The scene name is the mode name joined to the game mode with an underscore, so "A" and
        // "B" load scene "A_B".
        SceneManager.LoadScene(_menuManager._playModeName.text + "_" + _menuManager._gameMode);

    }
}
