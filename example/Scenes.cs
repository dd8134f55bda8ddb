// The scenes, built in code as the engine would load them: only the objects and components that
// the scripts look up by name, path or tag, or are handed in public fields, with blank placeholders
// for art and sound. Shared by the example host and the tests.
using System;
using System.Linq;
using Cinemachine;
using CompleteProject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each mode name, joined with _PvP or _PvE, names a registered game scene.
    /// </summary>
    public static readonly string[] Modes = { "Snowballs Mode", "Tornado Mode", "Sword Mode", "CarWars Mode", "Trap Mode", "Teleport Mode", "Football Mode" };
    public const string Editor = "Level Editor";

    /// <summary>The mode screen's choices, which the Menu scene holds as scene values.</summary>
    public static string PlayModeName = "Snowballs Mode", GameMode = "PvP", RoundCount = "3";

    /// <summary>
    /// Registers 17 builders: Menu, plus two sides for each of the seven modes and the Level
    /// Editor; both editor entries build the same EditorScene, and each lambda captures its own
    /// mode and side as foreach gives a fresh variable per pass.
    /// </summary>
    public static void Register()
    {
        Engine.Scenes["Menu"] = Menu;
        foreach (string mode in Modes.Append(Editor))
            foreach (string side in new[] { "PvP", "PvE" })
                Engine.Scenes[mode + "_" + side] = mode == Editor ? (Action)EditorScene : () => Match(mode, side == "PvP");
    }

    /// <summary>Creates the object at path below root (a scene root when root is null), and the objects on its way.</summary>
    public static GameObject At(Transform root, string path, params Type[] components)
    {
        // Path parts are looked up only below a given root: with root null, root?.Find gives null
        // and the first part is always a new root object, which is why ModeBG and ScoreBG are
        // later reached through GameObject.Find before adding a second child.
        GameObject made = null;
        foreach (string part in path.Split('/'))
        {
            Transform found = root?.Find(part);
            made = found != null ? found.gameObject : new GameObject(part);
            // The object is parented even when it was found, which leaves it where it is.
            made.transform.SetParent(root);
            root = made.transform;
        }
        foreach (Type type in components)
            made.GetType().GetMethod("AddComponent").MakeGenericMethod(type).Invoke(made, null);
        return made;
    }

    /// <summary>A finger down at from, moved to to over ten frames when they differ, then lifted.</summary>
    public static void Touch(Vector2 from, Vector2 to)
    {
        // The finger goes down for one frame of a thirtieth of a second; a tap then gets only the
        // lifting frame, two frames in all.
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Began, position = from } };
        Engine.Frame(1 / 30f);
        for (int step = 1; step <= 10 && (from.x != to.x || from.y != to.y); step++)
        {
            // Step n of 10 lies n tenths of the way: from (100, 100) to (200, 300), step 3 is at
            // (130, 160), each with a delta of (10, 20).
            Vector2 at = new Vector2(from.x + (to.x - from.x) * step / 10, from.y + (to.y - from.y) * step / 10);
            Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Moved, position = at, deltaPosition = new Vector2((to.x - from.x) / 10, (to.y - from.y) / 10) } };
            Engine.Frame(1 / 30f);
        }
        Input.touches = new[] { new UnityEngine.Touch { phase = TouchPhase.Ended, position = to } };
        Engine.Frame(1 / 30f);
        // The touches are cleared after the lift so that later frames see no finger.
        Input.touches = new UnityEngine.Touch[0];
    }

    /// <summary>
    /// The text is set only on a Text; a TextMeshPro label added through here keeps its default
    /// text.
    /// </summary>
    static T Add<T>(Transform root, string path, string text = "") where T : Component, new()
    {
        T component = At(root, path).AddComponent<T>();
        if (component is Text label)
            label.text = text;
        return component;
    }

    /// <summary>
    /// Returns the object it is given, so the call can wrap At and a field assignment in one line.
    /// </summary>
    static GameObject Hidden(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// Named clips with no sound data; only the length of each array is chosen.
    /// </summary>
    static AudioClip[] Clips(int count) => Enumerable.Range(0, count).Select(i => new AudioClip { name = "clip " + i }).ToArray();

    /// <summary>
    /// The scripts read the child Text through textComponent, as the room fields below do, rather
    /// than the InputField itself.
    /// </summary>
    static InputField Field(Transform root, string path)
    {
        InputField field = Add<InputField>(root, path);
        field.textComponent = Add<Text>(field.transform, "Text");
        return field;
    }

    /// <summary>The editor's placeable objects; the menu needs their names to delete a level's keys.</summary>
    static GameObject[] EditorPrefabs()
    {
        // The shelf is made inactive, so every prefab below it is inactive in the hierarchy; each
        // scene that calls this gets its own shelf.
        Transform shelf = Hidden(At(null, "Prefabs")).transform;
        GameObject tree = At(shelf, "Tree"), fence = At(shelf, "Fence"), car = At(shelf, "CCar Jeep");
        tree.layer = 10;
        // The Tree takes layer 10, the Fence, its Plank and the jeep layer 15, and the jeep's
        // CarChasse and Wheels layer 8, none of them the Ground's layer 9.
        fence.layer = car.layer = At(fence.transform, "Plank").layer = 15;
        At(car.transform, "CarChasse").layer = At(car.transform, "Wheels").layer = 8;
        // The colliders go on the Tree itself but on the child parts of the Fence and the jeep, so
        // Look names the Fence and the jeep through the parent.
        foreach (GameObject solid in new[] { tree, fence.transform.Find("Plank").gameObject, car.transform.Find("CarChasse").gameObject, car.transform.Find("Wheels").gameObject })
        {
            BoxCollider box = solid.AddComponent<BoxCollider>();
            // A 2 x 2 x 2 box centred 1 unit up has its bottom at the object's origin.
            box.center = new Vector3(0, 1, 0);
            box.size = new Vector3(2, 2, 2);
            box.isTrigger = true;
        }
        return new[] { tree, fence, car };
    }

    static void Menu()
    {
        // The tag is what Camera.main looks for; the editor scene tags its camera the same way.
        Camera camera = At(null, "Main Camera", typeof(Camera)).GetComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        GameObject menu = At(null, "Menu", typeof(AudioSource));
        MenuManager manager = menu.AddComponent<MenuManager>();
        MenuEditorManager editorMenu = menu.AddComponent<MenuEditorManager>();
        MenuNetworkManager network = menu.AddComponent<MenuNetworkManager>();
        foreach (string character in new[] { "Character 1", "Character 2" })
        {
            // Both characters start at y -10, the height HideCharacterForSelection sends them back
            // to, left and right of centre.
            At(menu.transform, character).transform.position = new Vector3(character == "Character 1" ? -2 : 2, -10, 0);
            foreach (string mark in new[] { "/ReadyButton", "/NotReadyButton" })
                At(menu.transform, character + mark, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
            foreach (string part in new[] { "/Character Selection Right", "/Character Selection Left", "/CharacterType Text" })
                At(menu.transform, character + part);
        }
        At(menu.transform, "Portal", typeof(ParticleSystem), typeof(AudioSource));
        At(menu.transform, "PlayCar", typeof(PlayMakerFSM), typeof(AudioSource));
        // The selection label starts at alpha 0 too.
        Add<TextMeshPro>(menu.transform, "Menu Button Character Selection").color = new Color(1, 1, 1, 0);

        manager._menuClips = Clips(3);
        manager._cameraTransform = camera.transform;
        // MoneyText must sit under an Image with a DollarSymbol sibling, as
        // HideCharacterForSelection fades the parent's Image and finds DollarSymbol through the
        // parent.
        manager._moneyText = Add<Text>(At(null, "MoneyBG", typeof(Image)).transform, "MoneyText", "money");
        Add<Image>(manager._moneyText.transform.parent, "DollarSymbol");
        manager._character_1 = menu.transform.Find("Character 1");
        manager._character_2 = menu.transform.Find("Character 2");
        // The mode screen's values start from the static fields that Main may have set from the
        // command line.
        manager._playModeName = Add<Text>(null, "ModeBG/PlayModeName", PlayModeName);
        manager._roundCountText = Add<Text>(GameObject.Find("ModeBG").transform, "RoundCount", RoundCount);
        manager._gameMode = GameMode;

        GameObject editorBG = Hidden(At(null, "EditorBG"));
        Add<Text>(Field(editorBG.transform, "CreateLevelBG/LevelNameImage/InputField").transform, "Placeholder", "Level name");
        At(editorBG.transform, "Scroll View/Viewport/Content");
        // Rows is inactive and holds the Level and Room templates; GameObject.Find cannot reach
        // them, so the scripts get them through fields.
        GameObject level = At(Hidden(At(null, "Rows")).transform, "Level", typeof(Button));
        Add<Text>(level.transform, "LevelName");
        Add<Text>(level.transform, "LevelDate");
        editorMenu._editorBG = editorBG;
        editorMenu._level = level;
        editorMenu._editorPrefabs = EditorPrefabs();

        GameObject roomsBG = Hidden(At(null, "RoomsBG"));
        At(roomsBG.transform, "PlayButton", typeof(Button));
        At(roomsBG.transform, "Scroll View/Viewport/Content");
        // The Room template shares the inactive Rows parent with Level.
        GameObject room = At(level.transform.parent, "Room", typeof(Button));
        Add<Text>(room.transform, "RoomName");
        Add<Text>(At(room.transform, "DollarImage", typeof(Image)).transform, "BetCount");
        network._room = room;
        // The network script is handed the Text inside each input field, not the InputField.
        network._roomName = Field(roomsBG.transform, "RoomNameInput").textComponent;
        network._roomRounds = Field(roomsBG.transform, "RoomRoundsInput").textComponent;
        network._roomBet = Field(roomsBG.transform, "RoomBetInput").textComponent;
        network._roomsBG = roomsBG;
        // The waiting and leaving panels start hidden.
        network._waitBG = Hidden(At(null, "WaitBG"));
        network._leaveBG = Hidden(At(null, "LeaveBG"));
        At(null, "AdsBanner", typeof(Image));
        At(null, "PurchaseManager", typeof(PurchaseManager));
    }

    static void EditorScene()
    {
        Camera camera = At(null, "Main Camera", typeof(Camera)).GetComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        // The camera sits 25 up and 30 back, pitched 60 degrees down towards the origin.
        camera.transform.position = new Vector3(0, 25, -30);
        camera.transform.eulerAngles = new Vector3(60, 0, 0);
        GameObject ground = At(null, "Ground");
        // The Ground is on layer 9, and its 400 x 400 box is centred half a unit down so its top
        // face lies at y 0.
        ground.layer = 9;
        BoxCollider floor = ground.AddComponent<BoxCollider>();
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(400, 1, 400);

        EditorManagerScript editor = At(null, "EditorManager", typeof(AudioSource)).AddComponent<EditorManagerScript>();
        editor._editorPrefabs = EditorPrefabs();
        // 1 << 9 is 512, a mask holding only layer 9, the Ground's; the prefabs' layers 8, 10 and
        // 15 are outside it.
        editor._layerMask = 1 << 9;
        editor._clips = Clips(3);
        Transform editorCanvas = (editor._editorCanvas = At(null, "EditorCanvas")).transform;
        Transform gameCanvas = (editor._gameCanvas = At(null, "GameCanvas")).transform;
        editor._editButton = At(editorCanvas, "EditButton");
        editor._deleteButton = At(editorCanvas, "DeleteButton");
        editor._playButton = At(editorCanvas, "PlayButton");
        editor._EnvironmentButton = At(editorCanvas, "EnvironmentButton");
        editor._PropsButton = At(editorCanvas, "PropsButton");
        editor._OtherButton = At(editorCanvas, "OtherButton");
        // These buttons and scroll bars start hidden while the others show.
        editor._acceptButton = Hidden(At(editorCanvas, "AcceptButton"));
        editor._rotateButton = Hidden(At(editorCanvas, "RotateButton"));
        editor._cancelButton = Hidden(At(editorCanvas, "CancelButton"));
        editor._backButton = Hidden(At(editorCanvas, "BackButton"));
        editor._backToObjectsButton = Hidden(At(editorCanvas, "BackToObjectsButton"));
        editor._EnvironmentScrollBar = Hidden(At(editorCanvas, "EnvironmentScrollBar"));
        editor._PropsScrollBar = Hidden(At(editorCanvas, "PropsScrollBar"));
        editor._OtherScrollBar = Hidden(At(editorCanvas, "OtherScrollBar"));
        foreach (string image in new[] { "1PlayerButton", "1PlayerButton/Pawn", "2PlayerButton", "2PlayerButton/Pawn1", "2PlayerButton/Pawn2" })
            At(editorCanvas, image, typeof(Image));

        // Each player gets a root rig holding a tagged character, a hidden camera and a hidden
        // virtual camera, plus a joystick and action button on the game canvas.
        foreach (string player in new[] { "1", "2" })
        {
            Transform rig = At(null, "Player " + player).transform;
            At(rig, "Character " + player).tag = "Character " + player;
            Hidden(At(rig, "Camera", typeof(Camera)));
            Hidden(At(rig, "VirtualCamera", typeof(CinemachineVirtualCamera), typeof(CinemachineTransposer)));
            At(gameCanvas, player == "1" ? "JoystickWalk" : "JoystickWalk 2");
            At(gameCanvas, player == "1" ? "ActionButton" : "ActionButton 2");
        }
        At(gameCanvas, "PauseBG").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 380);
    }

    static void Match(string mode, bool pvp)
    {
        // The game manager is given five clips.
        At(null, "GameManager", typeof(AudioSource)).AddComponent<GameManager>()._clips = Clips(5);
        At(null, "MusicBG", typeof(AudioSource));
        Add<Text>(null, "ScoreBG/Player 1 Text");
        // At cannot reuse a root object, so the second score text is added under the ScoreBG that
        // the line above made, found by name.
        Add<Text>(GameObject.Find("ScoreBG").transform, "Player 2 Text");
        Transform gameOver = At(null, "GameOverBG").transform;
        // The game-over panel starts anchored at y 600.
        gameOver.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 600);
        foreach (string label in new[] { "WinnerBG/WinnerText", "KillCountBG/ScoreText", "DollarBG/MoneyText" })
            Add<Text>(gameOver, label);
        At(null, "PauseBG").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 380);
        At(null, "PauseButton");
        At(null, "JoystickWalk");
        // A second joystick exists only in PvP.
        if (pvp)
            At(null, "JoystickWalk 2");
        Transform tutorial = At(null, "TutorialSprite").transform;
        foreach (string slide in new[] { "Slide 1", "Slide 2", "Slide 3" })
            At(tutorial, "TutorialSlides/" + slide);
        Add<Text>(tutorial, "TapToPlayText", "Tap to play");
        Add<Text>(tutorial, "PageNumText");

        foreach (string player in new[] { "1", "2" })
        {
            Transform character = At(null, "Character " + player).transform;
            character.gameObject.tag = "Character " + player;
            if (mode == "Snowballs Mode")
            {
                At(character, "Hand/Normal Snowball");
                // The SnowballScript goes on Hand, the parent of the Prickly Snowball.
                At(character, "Hand/Prickly Snowball").transform.parent.gameObject.AddComponent<SnowballScript>();
            }
            if (mode == "Sword Mode")
            {
                character.gameObject.AddComponent<AudioSource>();
                foreach (string weapon in new[] { "Axe", "Spade", "Saw", "Sword" })
                    Hidden(At(character, "Weapons/" + weapon));
                character.Find("Weapons").gameObject.AddComponent<AudioSource>();
            }
            // In PvP both characters get the player controller; in PvE Character 1 gets it and
            // Character 2 gets the AI controller.
            if (mode == "Teleport Mode" && (pvp || player == "1"))
                character.gameObject.AddComponent<TeleportModePlayerControllerScript>();
            else if (mode == "Teleport Mode")
                character.gameObject.AddComponent<TeleportModeAIControllerScript>();
            if (mode == "Football Mode")
                Hidden(At(null, "Player " + player + " Root/Teleport"));
        }
        // Tornado, CarWars and Trap modes add their own root objects; the other modes add none.
        string[] extras = mode == "Tornado Mode" ? new[] { "DrunkBot Right", "DrunkBot Left" }
                        : mode == "CarWars Mode" ? new[] { "Traffic", "PoliceCar 1", "PoliceCar 2" }
                        : mode == "Trap Mode" ? new[] { "PowerUp" } : new string[0];
        foreach (string extra in extras)
            At(null, extra);
        if (mode == "Football Mode")
            Hidden(At(null, "Soccer Ball/Smoke"));
    }
}
