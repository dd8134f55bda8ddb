/*
 * Holds the main menu's scene values that MenuEditorManager and MenuNetworkManager share, and moves
 * the menu between its main view and character selection. The mode screen sets _playModeName,
 * _gameMode and _roundCountText; the game scene that WaitForGameStartNetwork loads is named from
 * the first two.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MenuManager : MonoBehaviour
{
    public AudioClip[] _menuClips;
    public Transform _cameraTransform;
    public Text _moneyText;
    public Transform _character_1;
    public Transform _character_2;
    /// <summary>
    /// "mainMenu" on the main view, "characterSelection" once the characters are in.
    /// </summary>
    public string _menuName = "mainMenu";
    public Text _playModeName;
    public string _gameMode;
    public Text _roundCountText;
    string _replacedPlayModeName;

    /// <summary>
    /// Called when DisableRoomsBG's camera move ends: the top view needs no more than 30 units.
    /// </summary>
    public void ChangeFarPlane()
    {
        Camera.main.farClipPlane = 30f;
    }

    /// <summary>
    /// An editor level's way to character selection. The editor scene is then loaded by the same
    /// line as a match, as "Level Editor_" + _gameMode. HideCharacterForSelection gives back the
    /// mode's name that this replaces.
    /// </summary>
    public void ToCharacterSelectionMenu()
    {
        _replacedPlayModeName ??= _playModeName.text;
        _playModeName.text = "Level Editor";
        StartCoroutine(GetComponent<MenuNetworkManager>().ShowCharacterForSelectionNetwork());
    }

    /// <summary>
    /// Reverses ShowCharacterForSelectionNetwork: the ready marks fade, the characters sink back
    /// below the stage and the money shows again.
    /// </summary>
    public IEnumerator HideCharacterForSelection()
    {
        _playModeName.text = _replacedPlayModeName ?? _playModeName.text;
        _replacedPlayModeName = null;
        foreach (string mark in new[] { "Character 1/ReadyButton", "Character 1/NotReadyButton", "Character 2/ReadyButton", "Character 2/NotReadyButton" })
            transform.Find(mark).GetComponent<SpriteRenderer>().DOFade(0, 0.3f);
        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(0, 0.3f);
        _character_1.DOMoveY(-10, 2f).SetEase(Ease.InOutBack);
        _character_2.DOMoveY(-10, 2f).SetEase(Ease.InOutBack);

        yield return new WaitForSeconds(2f);

        _moneyText.GetComponent<Text>().DOFade(1, 0.5f);
        _moneyText.transform.parent.GetComponent<Image>().DOFade(1, 0.5f);
        _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(1, 0.5f);
        _menuName = "mainMenu";
    }
}
