/*
 * Runs a touch-driven level editor and the match that plays on the edited level. Start freezes
 * time, rebuilds the saved layout from PlayerPrefs and starts the camera-pan coroutine. The UI
 * buttons then switch between three input coroutines, MoveCamera, MoveObject and
 * WaitForChosenObject, usually by calling StopAllCoroutines first, and they share state through
 * _currentHoldingObject, _isEdited, _previousLocation and _isOnUI. Accepting or replacing a held
 * object writes its whole-number position and rotation under keys built from the level name, the
 * prefab name and an index. PlayLevel sets up a one-player or split-screen match, and the game-end
 * path runs slow motion, may show an ad and reloads the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Cinemachine;

public class EditorManagerScript : MonoBehaviour
{
    public GameObject _gameCanvas;
    public GameObject _editorCanvas;
    /// <summary>
    /// Prefabs the editor can place. Each prefab's name is part of every PlayerPrefs key for its
    /// instances, and CreateObject picks a prefab by comparing a button's string to these names, so
    /// renaming a prefab cuts it off from its saved entries.
    /// </summary>
    public GameObject[] _editorPrefabs;
    /// <summary>
    /// Layers that MoveObject's raycast may land on when it drags the held object.
    /// </summary>
    public LayerMask _layerMask;
    private Camera _camera;
    public GameObject _acceptButton;
    public GameObject _rotateButton;
    public GameObject _editButton;
    public GameObject _deleteButton;
    public GameObject _backButton;
    public GameObject _cancelButton;
    public GameObject _playButton;
    public GameObject _EnvironmentButton;
    public GameObject _PropsButton;
    public GameObject _OtherButton;
    public GameObject _backToObjectsButton;
    public GameObject _EnvironmentScrollBar;
    public GameObject _PropsScrollBar;
    public GameObject _OtherScrollBar;
    /// <summary>
    /// The object being placed or edited, or null when nothing is held. WaitForChosenObject keeps
    /// polling for a tap while this is null, and the Accept and Cancel buttons reset it to null.
    /// </summary>
    private Transform _currentHoldingObject;
    /// <summary>
    /// Set true through SetOnUI so that a touch which began on the UI doesn't also pan the camera
    /// or drag the object. MoveCamera and MoveObject clear it when the first touch ends or is
    /// canceled.
    /// </summary>
    private bool _isOnUI;
    /// <summary>
    /// Static, so the character looks chosen before this scene loads carry into it. Start applies
    /// them only if at least one mesh has been set.
    /// </summary>
    public static Mesh _player1_Mesh = null;
    public static Mesh _player2_Mesh;
    public static Material _player1_Material;
    public static Material _player2_Material;
    /// <summary>
    /// Static, so it survives the scene reloads after each match and takes turns with the saved ad
    /// counter. It starts false each time the app launches.
    /// </summary>
    public static bool _isShowedNormalVideo;
    /// <summary>
    /// Not assigned in this class. It prefixes every PlayerPrefs key, so each level keeps its own
    /// set of saved objects.
    /// </summary>
    public static string _levelName;
    [HideInInspector]
    public bool _isGameEnd;
    [HideInInspector]
    public bool _playWithAi;
    private GameObject _gamePauseBG;
    private GameObject _joystick1;
    private GameObject _joystick2;
    private AudioSource _audioSource;
    /// <summary>
    /// Index 0 plays on every button press, 1 when the game pauses and 2 when it resumes.
    /// </summary>
    public AudioClip[] _clips;
    [HideInInspector]
    public bool _isOnePlayer;
    private float _desiredMousePosX;
    private float _desiredMousePosY;
    /// <summary>
    /// Position of an edited object before it was dragged. SaveSceneObjectData compares it with the
    /// stored positions to find which saved entry to overwrite.
    /// </summary>
    private Vector3 _previousLocation;
    /// <summary>
    /// True while an already saved object is being edited and false for a newly created one. It
    /// chooses between overwriting an entry and adding a new one in SaveSceneObjectData.
    /// </summary>
    private bool _isEdited;
    /// <summary>
    /// Field-of-view degrees per pixel of change in pinch distance.
    /// </summary>
    private float _perspectiveZoomSpeed = 0.1f;

    //Functions for initializing the scene.
    void Start()
    {
        // The editor runs with the simulation frozen. The coroutines still step because they yield
        // null once per frame, and the tweens use SetUpdate(true), so only the game itself waits
        // until PlayLevel sets timeScale back to 1.
        Time.timeScale = 0;
        LoadSceneObjectsData();
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;
        // Character looks are applied only in scenes that contain "Mesh 1". Both meshes and
        // materials are assigned together, even if only one of the static meshes has been set.
        if (GameObject.Find("Mesh 1") != null)
        {
            if (_player1_Mesh != null || _player2_Mesh != null)
            {
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player1_Mesh;
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player1_Material;

                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player2_Mesh;
                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player2_Material;
            }
        }
        _audioSource = GetComponent<AudioSource>();
        _gamePauseBG = GameObject.Find("PauseBG");
        _joystick1 = GameObject.Find("JoystickWalk");
        // GameObject.Find returns only active objects, so if "JoystickWalk 2" is missing or
        // inactive at this point the scene counts as a match against the AI and _joystick2 stays
        // null.
        if (GameObject.Find("JoystickWalk 2") == null)
        {
            _playWithAi = true;
        }
        else
        {
            _joystick2 = GameObject.Find("JoystickWalk 2");
        }
        // The gameplay UI stays hidden while editing, and PlayLevel turns it back on.
        _gameCanvas.SetActive(false);
        _camera = Camera.main;
        // Pan and pinch-zoom is the input mode on entry, until a create, edit or delete button
        // replaces it.
        StartCoroutine(MoveCamera());
    }

    //Function for loading saved objects in a loaded level.
    private void LoadSceneObjectsData()
    {
        // Key layout is "<level> <prefab> Count" for the number of saved instances and "<level>
        // <prefab> PosX <i>" and so on for each instance i. For a level "Arena" and a prefab
        // "Tree", the first instance's x lives under "Arena Tree PosX 0". A prefab with no Count
        // key reads 0 and produces no objects.
        for (int i = 0; i < _editorPrefabs.Length; i++)
        {
            for (int j = 0; j < PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " Count"); j++)
            {
                Vector3 position = new Vector3(PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosX " + j),
                                                PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosY " + j),
                                                PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosZ " + j));

                Vector3 eulerAngles = new Vector3(PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotX " + j),
                                                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotY " + j),
                                                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotZ " + j));

                // Instantiate adds "(Clone)" to the name, so the prefab name is restored. Later
                // saves and deletes build their keys from this name.
                GameObject g = Instantiate(_editorPrefabs[i]);
                g.name = _editorPrefabs[i].name;
                // Names starting with "CCar" have only their "CarChasse" child made solid. Every
                // other object has every collider on itself and its children made solid, which
                // undoes the trigger state objects carry while they are being moved.
                if (g.name.Substring(0, 4) == "CCar")
                {
                    g.transform.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
                }
                else
                {
                    for (int k = 0; k < g.GetComponents<Collider>().Length; k++)
                    {
                        g.GetComponents<Collider>()[k].isTrigger = false;
                    }
                    for (int k = 0; k < g.GetComponentsInChildren<Collider>().Length; k++)
                    {
                        g.GetComponentsInChildren<Collider>()[k].isTrigger = false;
                    }
                    // Objects on layer 15 are moved to layer 9 together with their direct children
                    // only. Deeper descendants keep their layer.
                    if (g.layer == 15)
                    {
                        g.layer = 9;
                        for (int k = 0; k < g.transform.childCount; k++)
                        {
                            g.transform.GetChild(k).gameObject.layer = 9;
                        }
                    }
                }
                // Stored values are whole numbers, so an object comes back exactly where the
                // snapped drag left it, and any fractional rotation is lost.
                g.transform.position = position;
                g.transform.eulerAngles = eulerAngles;
            }
        }
    }

    //Function for saving currently changed/edited object in a current being modified level.
    private void SaveSceneObjectData(bool isEdited)
    {
        // Editing: every saved entry whose stored position equals the truncated pre-drag position
        // is overwritten, since the loop doesn't stop at the first match. An object moved from
        // (4,0,-20) to (6,0,-18) therefore replaces the entry that held 4,0,-20.
        if (isEdited)
        {
            for (int i = 0; i < PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"); i++)
            {
                // The (int) cast truncates toward zero, for example -2.7 becomes -2. The stored
                // values were written with the same cast, so a position matches itself.
                if ((int)_previousLocation.x == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + i) &&
                    (int)_previousLocation.y == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + i) &&
                    (int)_previousLocation.z == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + i))
                {
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + i, (int)_currentHoldingObject.position.x);
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + i, (int)_currentHoldingObject.position.y);
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + i, (int)_currentHoldingObject.position.z);

                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotX " + i, Mathf.RoundToInt(_currentHoldingObject.eulerAngles.x));
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotY " + i, Mathf.RoundToInt(_currentHoldingObject.eulerAngles.y));
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotZ " + i, Mathf.RoundToInt(_currentHoldingObject.eulerAngles.z));
                }
            }
        }
        else
        {
            // New object: the current Count is used as the next free index, the six values are
            // written there, and Count goes up by one. With Count 2 the object lands at index 2
            // and Count becomes 3.
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                (int)_currentHoldingObject.position.x);
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                (int)_currentHoldingObject.position.y);
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                (int)_currentHoldingObject.position.z);

            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotX " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                Mathf.RoundToInt(_currentHoldingObject.eulerAngles.x));
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotY " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                Mathf.RoundToInt(_currentHoldingObject.eulerAngles.y));
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotZ " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"),
                                                                                                Mathf.RoundToInt(_currentHoldingObject.eulerAngles.z));
            // Count must be raised only after the six writes above, because each of those writes
            // reads Count to get its index.
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " Count", PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count") + 1);
        }
    }

    //Function for deleting current object in a current being modified level.
    private void DeleteSceneObjectData(Transform currentObject)
    {
        // Finds the entry whose stored position equals the object's truncated position and removes
        // it by shifting every later entry down by one index.
        for (int i = 0; i < PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count"); i++)
        {
            if ((int)currentObject.position.x == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosX " + i))
            {
                if ((int)currentObject.position.y == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosY " + i))
                {
                    if ((int)currentObject.position.z == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosZ " + i))
                    {
                        //Delete position coordinates saved in a player prefs.
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosX " + i);
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosY " + i);
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosZ " + i);

                        //Delete rotation values saved in a player prefs.
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotX " + i);
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotY " + i);
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotZ " + i);

                        // Each index j takes the values of j + 1. With Count 3 and a match at
                        // index 1, entry 2 moves to 1, and index 2 receives the values of the
                        // unset index 3, which GetInt reads as 0. The Count decrement below then
                        // leaves index 2 outside the range that is read.
                        for (int j = i; j < PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count"); j++)
                        {
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosX " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosX " + (j + 1)));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosY " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosY " + (j + 1)));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosZ " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosZ " + (j + 1)));

                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotX " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotX " + (j + 1)));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotY " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotY " + (j + 1)));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotZ " + j, PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotZ " + (j + 1)));
                        }
                        // Lowers Count by one for the removed entry, so that loading reads one fewer entry.
                        PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " Count", PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count") - 1);
                    }
                }
            }
        }
    }

    //Function of pause button that will pause the game
    //when clicked.
    public void GamePause()
    {
        // The click plays on every press. The pause or resume sound below plays only if one of the
        // branches runs.
        _audioSource.PlayOneShot(_clips[0]);
        // The branches test for exactly 1 or 0, so during the 0.2 slow-motion ending, or once
        // _isGameEnd is set, a press only plays the click.
        if (Time.timeScale == 1 && !_isGameEnd)
        {
            _audioSource.PlayOneShot(_clips[1]);
            // SetUpdate(true) makes the tween ignore timeScale, which is needed because the panel
            // keeps moving after timeScale is set to 0 two lines below. The panel slides to y 0
            // over one second.
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1f).SetUpdate(true).SetEase(Ease.OutCubic);
            _joystick1.SetActive(false);
            if (!_playWithAi)
            {
                _joystick2.SetActive(false);
            }
            Time.timeScale = 0;
        }
        else if (Time.timeScale == 0 && !_isGameEnd)
        {
            // Resuming slides the panel back to y 380 in half a second and restores the joysticks
            // that the match shows before the simulation starts again.
            _audioSource.PlayOneShot(_clips[2]);
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(380, 0.5f).SetUpdate(true).SetEase(Ease.InCubic);
            _joystick1.SetActive(true);
            if (!_playWithAi && !_isOnePlayer)
            {
                _joystick2.SetActive(true);
            }
            Time.timeScale = 1;
        }
    }

    //Function of buttons for showing the objects scroll bar.
    public void OpenObjectsScrollBar(string objectsType)
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backToObjectsButton.SetActive(true);
        _EnvironmentButton.SetActive(false);
        _PropsButton.SetActive(false);
        _OtherButton.SetActive(false);
        // Category buttons are hidden even if the string matches none of the cases, and then no
        // scroll bar opens. BackToObjectsMenu brings them back.
        switch (objectsType)
        {
            case "Environment":
                _EnvironmentScrollBar.SetActive(true);
                break;
            case "Props":
                _PropsScrollBar.SetActive(true);
                break;
            case "Other":
                _OtherScrollBar.SetActive(true);
                break;
        }
    }

    //Function of button for closing the objects scroll bar and goes to
    //Main game objects selection panel.
    public void BackToObjectsMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backToObjectsButton.SetActive(false);
        _EnvironmentScrollBar.SetActive(false);
        _PropsScrollBar.SetActive(false);
        _OtherScrollBar.SetActive(false);
        _EnvironmentButton.SetActive(true);
        _PropsButton.SetActive(true);
        _OtherButton.SetActive(true);
    }

    //Function for creating objects.
    public void CreateObject(string buttonName)
    {
        _audioSource.PlayOneShot(_clips[0]);
        for (int i = 0; i < _editorPrefabs.Length; i++)
        {
            // Buttons pass a prefab name. Only a prefab whose name equals that string exactly gets
            // created.
            if (buttonName == _editorPrefabs[i].name)
            {
                // Choosing a new prefab while another is still held commits the held one first,
                // the same way AcceptChanges does, including saving it. Nothing is left floating
                // in trigger state.
                if (_currentHoldingObject)
                {
                    if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
                    {
                        _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
                    }
                    else
                    {
                        for (int j = 0; j < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; j++)
                        {
                            _currentHoldingObject.gameObject.GetComponents<Collider>()[j].isTrigger = false;
                        }
                        for (int j = 0; j < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; j++)
                        {
                            _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[j].isTrigger = false;
                        }
                    }
                    // Here the layer swap runs for "CCar" objects as well, unlike in AcceptChanges
                    // and LoadSceneObjectsData, where it sits inside the non-car branch.
                    if (_currentHoldingObject.gameObject.layer == 15)
                    {
                        _currentHoldingObject.gameObject.layer = 9;
                        for (int j = 0; j < _currentHoldingObject.childCount; j++)
                        {
                            _currentHoldingObject.GetChild(j).gameObject.layer = 9;
                        }
                    }
                    // Uses the held object's own _isEdited value before it is reset for the new
                    // object a few lines below.
                    SaveSceneObjectData(_isEdited);
                }
                _currentHoldingObject = Instantiate(_editorPrefabs[i]).transform;
                _currentHoldingObject.name = _editorPrefabs[i].name;
                // Spawns on the camera's x, at height 0 and 20 units ahead in z, so the new object
                // starts in view.
                _currentHoldingObject.position = new Vector3(_camera.transform.position.x, 0, _camera.transform.position.z + 20);
                _editButton.SetActive(false);
                _deleteButton.SetActive(false);
                _playButton.SetActive(false);
                _backButton.SetActive(false);
                _acceptButton.SetActive(true);
                _rotateButton.SetActive(true);
                _cancelButton.SetActive(true);
                _isEdited = false;
                // Stops the camera-pan coroutine so that dragging moves the object, not the view.
                // MoveObject runs until the accept button is hidden.
                StopAllCoroutines();
                StartCoroutine(MoveObject());
            }
        }
    }

    //Function of button for rotating the objects
    //when clicked.
    public void RotateObject()
    {
        _audioSource.PlayOneShot(_clips[0]);
        // Each press adds 45 degrees about the vertical axis, so eight presses make a full turn.
        _currentHoldingObject.eulerAngles += Vector3.up * 45;
    }

    //Function of button for accepting the object position.
    public void AcceptChanges()
    {
        _audioSource.PlayOneShot(_clips[0]);
        // Makes the colliders solid again and, for objects that are not cars, moves layer 15 to 9,
        // before the position and rotation are saved.
        if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
        {
            _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
        }
        else
        {
            for (int j = 0; j < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; j++)
            {
                _currentHoldingObject.gameObject.GetComponents<Collider>()[j].isTrigger = false;
            }
            for (int j = 0; j < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; j++)
            {
                _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[j].isTrigger = false;
            }
            if (_currentHoldingObject.gameObject.layer == 15)
            {
                _currentHoldingObject.gameObject.layer = 9;
                for (int j = 0; j < _currentHoldingObject.childCount; j++)
                {
                    _currentHoldingObject.GetChild(j).gameObject.layer = 9;
                }
            }
        }
        // Writes or overwrites the entry depending on whether this object came from EditObjects or
        // from CreateObject.
        SaveSceneObjectData(_isEdited);
        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);
        // Hiding the accept button ends the MoveObject loop, whose condition checks that the
        // button is active.
        _acceptButton.SetActive(false);
        _rotateButton.SetActive(false);
        _cancelButton.SetActive(false);
        _isOnUI = false;
        _isEdited = false;
        _currentHoldingObject = null;
        // No StopAllCoroutines is needed here: the MoveObject loop has ended, and
        // WaitForChosenObject stopped once an object was held.
        StartCoroutine(MoveCamera());
    }

    //Function of button for canceling the object position.
    public void CancelObject()
    {
        _audioSource.PlayOneShot(_clips[0]);
        // Destroys the held object without writing or removing any PlayerPrefs entry.
        Destroy(_currentHoldingObject.gameObject);
        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);
        _acceptButton.SetActive(false);
        _rotateButton.SetActive(false);
        _cancelButton.SetActive(false);
        _isOnUI = false;
        _currentHoldingObject = null;
        StartCoroutine(MoveCamera());
    }

    //Function for choosing between one player and two players mode.
    public void PlayerCountChoice(bool isOnePlayer)
    {
        _audioSource.PlayOneShot(_clips[0]);
        _isOnePlayer = isOnePlayer;
        // The chosen mode's button and pawn icons are drawn fully opaque and the other's at half
        // alpha.
        if (_isOnePlayer)
        {
            GameObject.Find("1PlayerButton").GetComponent<Image>().color = Color.white;
            GameObject.Find("1PlayerButton").transform.Find("Pawn").GetComponent<Image>().color = Color.white;
            GameObject.Find("2PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("2PlayerButton").transform.Find("Pawn1").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("2PlayerButton").transform.Find("Pawn2").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
        }
        else
        {
            GameObject.Find("1PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("1PlayerButton").transform.Find("Pawn").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("2PlayerButton").GetComponent<Image>().color = Color.white;
            GameObject.Find("2PlayerButton").transform.Find("Pawn1").GetComponent<Image>().color = Color.white;
            GameObject.Find("2PlayerButton").transform.Find("Pawn2").GetComponent<Image>().color = Color.white;
        }
    }

    //Function of button for playing the current level.
    public void PlayLevel()
    {
        _audioSource.PlayOneShot(_clips[0]);
        StopAllCoroutines();
        // Starts the simulation that Start froze, and StopAllCoroutines above ends every editor
        // input coroutine first.
        Time.timeScale = 1;
        _editorCanvas.SetActive(false);
        _gameCanvas.SetActive(true);
        // The editor camera is switched off and each character's own camera takes over.
        _camera.gameObject.SetActive(false);
        if (_isOnePlayer)
        {
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").gameObject.SetActive(true);
            // A full-screen viewport, because only one player is shown.
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0, 0, 1f, 1f);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);
            // Places the single player's follow camera 9 units along x and 16 up, with no roll.
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(9, 16, 0);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_Lens.Dutch = 0;
            // Hides the whole second character, including its camera rig.
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.gameObject.SetActive(false);
            // The action button is anchored and positioned before it is deactivated on a later
            // line, because GameObject.Find can't find an inactive object, so these calls must
            // come first.
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchoredPosition = new Vector3(-100, 80, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, 0);
            GameObject.Find("ActionButton").SetActive(false);
            GameObject.Find("ActionButton 2").SetActive(false);
            _joystick2.SetActive(false);
            _joystick1.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
            _joystick1.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0);
            // Anchors the joystick to the bottom-left corner.
            _joystick1.GetComponent<RectTransform>().anchoredPosition = new Vector3(6, 0, 0);
        }
        else
        {
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").gameObject.SetActive(true);
            // Player one gets the left half of the screen. Player two gets the right half a few
            // lines below, with x starting at 0.5.
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0, 0, 0.5f, 1f);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(0, 16, -9);
            // The follow offset of 16 up and 9 back in z, with a Dutch roll of 90 degrees, turns
            // player one's view a quarter turn. The action button below is rotated by -90 degrees
            // to match.
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_Lens.Dutch = 90;
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("Camera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0.5f, 0, 0.5f, 1f);
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMax = new Vector2(0, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchoredPosition = new Vector3(100, 80, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, -90);
            GameObject.Find("ActionButton").SetActive(false);
            GameObject.Find("ActionButton 2").SetActive(false);
            _joystick2.SetActive(true);
            _joystick1.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            _joystick1.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            // Anchors the joystick to the top-left corner and moves it 170 units down from there.
            _joystick1.GetComponent<RectTransform>().anchoredPosition = new Vector3(6, -170, 0);
        }
    }

    //Function of buttons for editing and deleting the objects 
    //in a main gameplay level.
    public void EditObjects()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _editButton.SetActive(false);
        _deleteButton.SetActive(false);
        _playButton.SetActive(false);
        _backButton.SetActive(true);
        StopAllCoroutines();
        // Swaps camera panning for tap selection. The true argument makes a tapped object movable.
        StartCoroutine(WaitForChosenObject(true));
    }
    public void DeleteObjects()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _editButton.SetActive(false);
        _deleteButton.SetActive(false);
        _playButton.SetActive(false);
        _backButton.SetActive(true);
        StopAllCoroutines();
        // The false argument makes each tapped object get deleted.
        StartCoroutine(WaitForChosenObject(false));
    }

    //Function of button for going back to the main menu.
    public void BackToMainMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backButton.SetActive(false);
        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);
        // Ends the selection coroutine, which in delete mode would otherwise go on deleting every
        // tapped object, and restores camera panning.
        StopAllCoroutines();
        StartCoroutine(MoveCamera());
    }

    //Function for setting the main menu camera movement
    //if pointer is on top of the UI.
    public void SetOnUI(bool isOnUI)
    {
        // Only sets the flag. The coroutines clear it when the first touch ends or is canceled.
        _isOnUI = isOnUI;
    }

    //Coroutine for setting the camera position 
    //if clicked the pointer is not on top of the UI.
    IEnumerator MoveCamera()
    {
        // Runs until StopAllCoroutines is called, since nothing inside the loop breaks out.
        while (true)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    _isOnUI = false;
                }
            }
            // Pan and zoom are skipped while the touch belongs to the UI, but the bounds clamp
            // below still runs every frame.
            if (!_isOnUI)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // Lerp from p to p - d with factor t moves the camera by t·d in world
                        // units, against the finger. Time.deltaTime is 0 while timeScale is 0, so
                        // fixedDeltaTime is used for the factor: at 0.02 the factor is 0.04, and a
                        // 50-pixel drag to the right moves the camera 2 units to the left.
                        _camera.transform.position = Vector3.Lerp(_camera.transform.position, _camera.transform.position - new Vector3(Input.GetTouch(0).deltaPosition.x, 0, Input.GetTouch(0).deltaPosition.y), Time.fixedDeltaTime * 2f);
                    }
                }
                // With two fingers, touch 0 also pans through the branch above when it moves.
                if (Input.touchCount == 2)
                {
                    Touch touchZero = Input.GetTouch(0);
                    Touch touchOne = Input.GetTouch(1);

                    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Positive when the fingers close. For example, a distance that shrinks from
                    // 300 to 260 pixels gives 40 × 0.1 = +4 degrees of field of view, so the view
                    // zooms out.
                    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
                    _camera.fieldOfView += deltaMagnitudeDiff * _perspectiveZoomSpeed;
                    // Keeps the field of view between 15 and 40 degrees.
                    _camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView, 15f, 40f);
                }
            }
            // Limits x to -42..18 and z to -54..-10, which keeps panning inside that area.
            _camera.transform.position = new Vector3(Mathf.Clamp(_camera.transform.position.x, -42, 18),
                                                        _camera.transform.position.y,
                                                        Mathf.Clamp(_camera.transform.position.z, -54, -10));
            yield return null;
        }
    }

    //Coroutine for setting the object position 
    //if there is a currently being clicked/held object.
    IEnumerator MoveObject()
    {
        // Stops when AcceptChanges or CancelObject hides the accept button, or earlier if
        // StopAllCoroutines is called.
        while (_acceptButton.activeInHierarchy)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    _isOnUI = false;
                }
            }
            if (!_isOnUI)
            {
                if (Input.touchCount > 0)
                {
                    Ray ray = _camera.ScreenPointToRay(Input.GetTouch(0).position);
                    RaycastHit hit;
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // The held object's colliders are triggers while it is moved, so ignoring
                        // triggers lets the ray pass through it and land on a surface in
                        // _layerMask within 500 units.
                        if (Physics.Raycast(ray, out hit, 500, _layerMask, QueryTriggerInteraction.Ignore))
                        {
                            // Snaps to whole units. A hit at (3.4, 0.0, -7.6) places the object at
                            // (3, 0, -8), which the integer PlayerPrefs values store without loss.
                            _currentHoldingObject.position = new Vector3(Mathf.RoundToInt(hit.point.x), Mathf.RoundToInt(hit.point.y), Mathf.RoundToInt(hit.point.z));
                        }
                    }
                }
            }
            yield return null;
        }
    }

    //Coroutine for waiting the player to click an object that will be
    //edited or deleted.
    IEnumerator WaitForChosenObject(bool forEdit)
    {
        // In edit mode the loop ends as soon as an object is picked. In delete mode
        // _currentHoldingObject stays null, so the loop keeps deleting tapped objects until
        // StopAllCoroutines is called.
        while (_currentHoldingObject == null)
        {
            if (Input.touchCount > 0)
            {
                Ray ray = _camera.ScreenPointToRay(Input.GetTouch(0).position);
                RaycastHit hit;
                // Only a new touch selects, so dragging across objects doesn't pick or delete
                // several of them.
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (Physics.Raycast(ray, out hit))
                    {
                        // Only colliders on layers 10, 15 or 8, or on layer 9 with a name other
                        // than "Ground", can be chosen.
                        if (hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 15
                            || hit.collider.gameObject.layer == 8 || (hit.collider.gameObject.layer == 9 && hit.collider.gameObject.name != "Ground"))
                        {
                            _audioSource.PlayOneShot(_clips[0]);
                            if (forEdit)
                            {
                                _acceptButton.SetActive(true);
                                _backButton.SetActive(false);
                                // A layer-8 hit selects the collider's parent and doesn't show the
                                // rotate button, so such objects can be moved but not rotated.
                                if (hit.collider.gameObject.layer == 8)
                                {
                                    _currentHoldingObject = hit.collider.transform.parent;
                                }
                                else
                                {
                                    // The collider's own object is used when it has no parent,
                                    // otherwise its direct parent. Only one level is climbed.
                                    if (hit.collider.transform.parent == null)
                                    {
                                        _currentHoldingObject = hit.collider.transform;
                                    }
                                    else
                                    {
                                        _currentHoldingObject = hit.collider.transform.parent;
                                    }
                                    _rotateButton.SetActive(true);
                                }
                                // Turning the colliders into triggers lets MoveObject's raycast
                                // pass through the object while it is dragged. AcceptChanges makes
                                // them solid again.
                                if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
                                {
                                    _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = true;
                                }
                                else
                                {
                                    for (int j = 0; j < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; j++)
                                    {
                                        _currentHoldingObject.gameObject.GetComponents<Collider>()[j].isTrigger = true;
                                    }
                                    for (int j = 0; j < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; j++)
                                    {
                                        _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[j].isTrigger = true;
                                    }
                                }
                                // Records the pre-drag position that SaveSceneObjectData uses to
                                // find this object's saved entry.
                                _previousLocation = _currentHoldingObject.position;
                                _isEdited = true;
                                // Dragging starts at once. This coroutine ends at its next loop
                                // check because an object is now held.
                                StartCoroutine(MoveObject());
                            }
                            else
                            {
                                // Layer-8 hits are ignored in delete mode. Other hits remove the
                                // saved entry first, while the transform still has its position,
                                // and then destroy the object.
                                if (hit.collider.gameObject.layer != 8)
                                {
                                    if (hit.collider.transform.parent == null)
                                    {
                                        DeleteSceneObjectData(hit.collider.transform);
                                        Destroy(hit.collider.gameObject);
                                    }
                                    else
                                    {
                                        DeleteSceneObjectData(hit.collider.transform.parent);
                                        Destroy(hit.collider.transform.parent.gameObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }
    }

    //Functions of end game objects.
    public void GameEnd()
    {
        // Starts the ending sequence, which returns to the editor by itself.
        StartCoroutine(WaitForEndingSlowMo());
    }
    public void ReturnToMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        Time.timeScale = 1;
        // Restores normal time and a fixed step of 0.01 seconds, so the menu scene doesn't start
        // paused or in slow motion.
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        SceneManager.LoadScene("Menu");
    }
    public void ReturnToEditor()
    {
        _audioSource.PlayOneShot(_clips[0]);
        // Ads are considered only while "noads" is 0, which is also the value GetInt returns when
        // the key is missing.
        if (PlayerPrefs.GetInt("noads") == 0)
        {
            // Ads take turns. At 20 or more matches the normal video is chosen and the flag is set
            // whether or not the video was ready. At 40 or more with the flag set, the rewarded
            // video is chosen and the counter restarts. Trace: counter 20 shows the video, 21 to
            // 39 show nothing, 40 shows the rewarded video and resets to 0, then the increment
            // below makes it 1.
            if (PlayerPrefs.GetInt("adsCounter") >= 20 && !_isShowedNormalVideo)
            {
                if (UnityEngine.Advertisements.Advertisement.IsReady("video"))
                {
                    UnityEngine.Advertisements.Advertisement.Show("video");
                }
                _isShowedNormalVideo = true;
            }
            else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo)
            {
                if (UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
                {
                    UnityEngine.Advertisements.Advertisement.Show("rewardedVideo");
                }
                // Reset before the increment below, so the counter continues from 1.
                PlayerPrefs.SetInt("adsCounter", 0);
                _isShowedNormalVideo = false;
            }
        }
        // The counter is raised on every return, whether or not an ad was shown.
        PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);
        // Reloading the active scene runs Start again, which freezes time and rebuilds the layout
        // from PlayerPrefs.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    IEnumerator WaitForEndingSlowMo()
    {
        // Set before the first wait, so the pause button stops working during the whole ending.
        _isGameEnd = true;
        // Waits 0.2 seconds of game time before slowing down.
        yield return new WaitForSeconds(0.2f);
        Time.timeScale = 0.2f;
        // The fixed step is scaled with timeScale, 0.01 × 0.2 = 0.002 seconds, so physics keeps
        // the same number of steps per second of game time.
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        // Realtime wait, so the slow motion lasts one real second and isn't stretched fivefold by
        // the 0.2 time scale.
        yield return new WaitForSecondsRealtime(1f);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        // The same ad rotation as ReturnToEditor, run after normal speed is restored.
        if (PlayerPrefs.GetInt("noads") == 0)
        {
            if (PlayerPrefs.GetInt("adsCounter") >= 20 && !_isShowedNormalVideo)
            {
                if (UnityEngine.Advertisements.Advertisement.IsReady("video"))
                {
                    UnityEngine.Advertisements.Advertisement.Show("video");
                }
                _isShowedNormalVideo = true;
            }
            else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo)
            {
                if (UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
                {
                    UnityEngine.Advertisements.Advertisement.Show("rewardedVideo");
                }
                PlayerPrefs.SetInt("adsCounter", 0);
                _isShowedNormalVideo = false;
            }
        }
        // Waits two seconds of game time, with timeScale back at 1, before the counter is raised
        // and the scene reloads.
        yield return new WaitForSeconds(2f);
        PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);
        // Reloads the scene, so Start runs again and play returns to the frozen editor with the
        // saved layout.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
