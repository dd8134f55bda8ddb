/*
 * Drives the level-editor menu panel, keeping saved levels in PlayerPrefs under the indexed keys
 * "LevelName i" and "LevelDate i" plus a "LevelsCount" total. OpenEditorMenu rebuilds the
 * scrolling list from those keys, and CreateLevel appends a new entry at index LevelsCount and
 * adds its row. Clicking a row runs ChooseRoom, which records the selected button and its name.
 * PlayLevel hands that name to the editor through a static field, while DeleteLevel removes the
 * selected level's keys and object placement keys, then shifts later entries down one index.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuEditorManager : MonoBehaviour
{
    /// <summary>
    /// Root panel of the menu; the scroll list and the name input are found by path beneath it.
    /// </summary>
    public GameObject _editorBG;
    /// <summary>
    /// Prefab for one list row; it needs a Button and child Texts named LevelName and LevelDate.
    /// </summary>
    public GameObject _level;
    /// <summary>
    /// Only the names of these prefabs are used, as part of the PlayerPrefs keys for a level's
    /// placed objects.
    /// </summary>
    public GameObject[] _editorPrefabs;

    private int _currentLevelMode;
    /// <summary>
    /// Name of the row last picked in ChooseRoom; PlayLevel passes it on.
    /// </summary>
    private string _chosenLevelName;
    /// <summary>
    /// Row button currently selected; DeleteLevel reads its name and destroys it, and does nothing
    /// while no row is chosen.
    /// </summary>
    private Button _currentBtn;

    #region Main Editor Methods
    public void OpenEditorMenu()
    {
        // The panel is activated first because GameObject.Find below only finds active objects.
        _editorBG.SetActive(true);
        EnablePlaceHolder(_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField/Placeholder").GetComponent<Text>());

        // Destroy levels
        if(GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so child indices stay the same while
            // this loop runs.
            for (int i = 0; i < GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.childCount; i++)
            {
                if (GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.GetChild(i).name == "Level")
                {
                    Destroy(GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.GetChild(i).gameObject);
                }
            }
        }

        // Check all rooms
        for (int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {
            if(PlayerPrefs.GetString("LevelName " + i) == null) {
                return;
            }
            GameObject level = Instantiate(_level, _editorBG.transform.Find("Scroll View/Viewport/Content"));
            level.name = "Level";
            // level is declared inside the loop, so each listener captures its own row.
            level.GetComponent<Button>().onClick.AddListener(delegate { ChooseRoom(level.GetComponent<Button>()); });
            level.transform.Find("LevelName").GetComponent<Text>().text = PlayerPrefs.GetString("LevelName " + i);
            level.transform.Find("LevelDate").GetComponent<Text>().text = PlayerPrefs.GetString("LevelDate " + i);
        }
    }

    public void CreateLevel()
    {
        // The click sound plays before the checks, so rejected attempts are heard too; it needs an
        // AudioSource and a MenuManager on this object.
        GetComponent<AudioSource>().PlayOneShot(GetComponent<MenuManager>()._menuClips[1]);

        // Check if text is empty
        if(_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text == string.Empty)
        {
            return;
        }
        // Check if the level name already exists
        for(int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {
            if (_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text == PlayerPrefs.GetString("LevelName " + i))
            {
                return;
            }
        }
        // Create level
        PlayerPrefs.SetString("LevelName " + PlayerPrefs.GetInt("LevelsCount"), _editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text);
        PlayerPrefs.SetString("LevelDate " + PlayerPrefs.GetInt("LevelsCount"), System.DateTime.Now.ToString("yyyy-MM-dd"));


        GameObject level = Instantiate(_level, _editorBG.transform.Find("Scroll View/Viewport/Content"));
        level.name = "Level";
        level.GetComponent<Button>().onClick.AddListener(delegate { ChooseRoom(level.GetComponent<Button>()); });
        level.transform.Find("LevelName").GetComponent<Text>().text = PlayerPrefs.GetString("LevelName " + PlayerPrefs.GetInt("LevelsCount"));
        level.transform.Find("LevelDate").GetComponent<Text>().text = PlayerPrefs.GetString("LevelDate " + PlayerPrefs.GetInt("LevelsCount"));
        // Incremented last, because the lines above still read the old count as the new index.
        PlayerPrefs.SetInt("LevelsCount", PlayerPrefs.GetInt("LevelsCount") + 1);
    }

    public void ChooseRoom(Button btn)     // Select a level
    {
        GetComponent<AudioSource>().PlayOneShot(GetComponent<MenuManager>()._menuClips[1]);
        if (_currentBtn != null)
        {
            _currentBtn.interactable = true;
        }
        // The disabled button marks the selection; the previous one was re-enabled above.
        btn.interactable = false;
        _chosenLevelName = btn.transform.Find("LevelName").GetComponent<Text>().text;
        _currentBtn = btn;
    }

    public void PlayLevel()
    {
        _editorBG.SetActive(false);
        // A static field carries the chosen name across to the editor.
        EditorManagerScript._levelName = _chosenLevelName;
        GetComponent<MenuManager>().ToCharacterSelectionMenu();
    }

    public void DeleteLevel()
    {
        // With no row chosen, or once the chosen row is deleted, there is nothing to delete.
        if (_currentBtn == null)
        {
            return;
        }
        for (int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {
            if (_currentBtn.transform.Find("LevelName").GetComponent<Text>().text == PlayerPrefs.GetString("LevelName " + i))
            {
                // Placement keys are built from the stored name, so they are removed before the
                // LevelName key for this index is deleted.
                DeleteAllRelativeKeys(i);
                // Each later entry moves down one index: deleting index 1 of levels 0, 1 and 2
                // copies index 2 into index 1.
                for (int j = i; j < PlayerPrefs.GetInt("LevelsCount"); j++)
                {
                    PlayerPrefs.SetString("LevelName " + j, PlayerPrefs.GetString("LevelName " + (j+1)));
                    PlayerPrefs.SetString("LevelDate " + j, PlayerPrefs.GetString("LevelDate " + (j + 1)));
                }
            }
        }
        Destroy(_currentBtn.gameObject);
        _currentBtn = null;
        _chosenLevelName = null;
        // The count drops by one to match the shifted entries.
        PlayerPrefs.SetInt("LevelsCount", PlayerPrefs.GetInt("LevelsCount") - 1);
    }

    public void CloseEditorMenu()
    {
        _editorBG.SetActive(false);
    }

    #endregion

    #region Other Editor Methods

    /// <summary>
    /// OpenEditorMenu calls this on the name input's placeholder.
    /// </summary>
    public void EnablePlaceHolder(Text text)
    {
        text.color = new Color(170f / 255f, 170f / 255f, 170f / 255f, 1f);
        text.enabled = true;
    }

    private void DeleteAllRelativeKeys(int i)
    {
        for (int j = 0; j < _editorPrefabs.Length; j++)
        {
            // Keys take the form "<level name> <prefab name> <field>", where the field is Count,
            // or PosX to RotZ followed by a number.
            for (int c = 0; c < PlayerPrefs.GetInt(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " Count"); c++)
            {
                    // Each pass deletes the six position and rotation keys numbered c; the Count
                    // key itself goes once all of them are gone.
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " PosX " + c);
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " PosY " + c);
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " PosZ " + c);
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " RotX " + c);
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " RotY " + c);
                    PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " RotZ " + c);
               }
               PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i) + " " + _editorPrefabs[j].name + " Count");
        }
        // The level's own name and date entries are deleted last.
        PlayerPrefs.DeleteKey("LevelName " + i);
        PlayerPrefs.DeleteKey("LevelDate " + i);
    }

    #endregion
}
