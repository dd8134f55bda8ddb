/*
 * Tests the level editor scene through EditorManagerScript. Each test seeds PlayerPrefs with a
 * saved layout for level "Arena", loads "Level Editor_PvP", drives the editor's public methods and
 * simulated taps and drags, then checks scene objects, UI visibility, time scale and saved keys. A
 * layout is stored per prefab as a Count key plus PosX, PosZ and RotY keys indexed from zero, and
 * OpenWith and Saved write and read that same scheme.
 */
using Cinemachine;
using UnityEngine;
using Xunit;
using static Play;

public class EditorTests
{
    /// <summary>
    /// Looked up by name on every access, so after a scene reload it returns the manager of the
    /// newly loaded scene.
    /// </summary>
    static EditorManagerScript Editor => Get<EditorManagerScript>("EditorManager");

    /// <summary>Stores objects of one prefab in level "Arena" as the editor saves them, then opens the editor.</summary>
    static void OpenWith(string prefab, params (int x, int z)[] places)
    {
        // Load clears PlayerPrefs and static state and resets the level name to "Arena", so it
        // must run before the keys are written, and Go afterwards keeps them.
        Load("Menu");
        for (int i = 0; i < places.Length; i++)
        {
            PlayerPrefs.SetInt("Arena " + prefab + " PosX " + i, places[i].x);
            PlayerPrefs.SetInt("Arena " + prefab + " PosZ " + i, places[i].z);
            // Every seeded object gets rotation 90, which the saved-entry assertions below expect
            // to find unchanged.
            PlayerPrefs.SetInt("Arena " + prefab + " RotY " + i, 90);
        }
        // Count equals places.Length, so calling with no places seeds an empty layout for that
        // prefab, with Count 0.
        PlayerPrefs.SetInt("Arena " + prefab + " Count", places.Length);
        Go("Level Editor_PvP");
    }

    /// <summary>
    /// Returns (PosX, PosZ, RotY) for entry i; missing keys read as 0.
    /// </summary>
    static (int, int, int) Saved(string prefab, int i) =>
        (PlayerPrefs.GetInt("Arena " + prefab + " PosX " + i), PlayerPrefs.GetInt("Arena " + prefab + " PosZ " + i), PlayerPrefs.GetInt("Arena " + prefab + " RotY " + i));

    [Fact]
    public void StartFreezesTimeAndRebuildsTheSavedLayout()
    {
        // One fence at (4, -20) should come back at y 0, turned 90 degrees, on layer 9 with solid
        // colliders.
        OpenWith("Fence", (4, -20));
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("GameCanvas"));
        GameObject fence = Find("Fence");
        // Compares the ToString forms, so small float differences below the printed precision do
        // not fail the check.
        Assert.Equal(new Vector3(4, 0, -20).ToString(), fence.transform.position.ToString());
        Assert.Equal(90, fence.transform.eulerAngles.y);
        Assert.Equal(9, fence.layer);
        Assert.Equal(9, Find("Fence/Plank").layer);
        Assert.False(Get<Collider>("Fence/Plank").isTrigger);
    }

    [Fact]
    public void TheCCarBranchOnlyMakesCarChasseSolid()
    {
        // Seeded CCar objects are expected to land on layer 15, with only the CarChasse collider
        // made solid and the Wheels left as a trigger.
        OpenWith("CCar Jeep", (0, -20));
        Assert.False(Get<Collider>("CCar Jeep/CarChasse").isTrigger);
        Assert.True(Get<Collider>("CCar Jeep/Wheels").isTrigger);
        Assert.Equal(15, Find("CCar Jeep").layer);
    }

    [Fact]
    public void ObjectsMenuOpensOneScrollBarAndGoesBack()
    {
        OpenWith("Tree");
        Editor.OpenObjectsScrollBar("Props");
        Assert.True(Shown("EditorCanvas/PropsScrollBar"));
        Assert.False(Shown("EditorCanvas/EnvironmentScrollBar"));
        Assert.False(Shown("EditorCanvas/EnvironmentButton"));
        Assert.True(Shown("EditorCanvas/BackToObjectsButton"));
        Editor.BackToObjectsMenu();
        Assert.False(Shown("EditorCanvas/PropsScrollBar"));
        Assert.True(Shown("EditorCanvas/EnvironmentButton"));
        Assert.False(Shown("EditorCanvas/BackToObjectsButton"));
    }

    [Fact]
    public void ANewObjectIsMovedRotatedAndSavedAtIndexCount()
    {
        OpenWith("Tree", (-20, -30));
        Editor.CreateObject("Tree");
        Assert.True(Shown("EditorCanvas/AcceptButton"));
        Assert.False(Shown("EditorCanvas/PlayButton"));
        // The new tree is picked up at (0, 0, -10) and dropped at (6, 0, -20); one RotateObject
        // then gives rotation 45, stored at index 1 because index 0 is taken.
        Drag(new Vector3(0, 0, -10), new Vector3(6, 0, -20));
        Editor.RotateObject();
        Editor.AcceptChanges();
        // Count grows from 1 to 2, and the seeded entry at index 0 keeps its values.
        Assert.Equal(2, PlayerPrefs.GetInt("Arena Tree Count"));
        Assert.Equal((-20, -30, 90), Saved("Tree", 0));
        Assert.Equal((6, -20, 45), Saved("Tree", 1));
        Assert.False(Shown("EditorCanvas/AcceptButton"));
        Assert.True(Shown("EditorCanvas/PlayButton"));
    }

    [Fact]
    public void ChoosingAnotherObjectCommitsTheHeldOneAndCancelSavesNothing()
    {
        OpenWith("Tree");
        // Creating a second object while the jeep is still held commits the jeep: its Count
        // becomes 1 and it sits on layer 9, not the 15 it would get when a saved layout is loaded.
        Editor.CreateObject("CCar Jeep");
        Editor.CreateObject("Tree");
        Assert.Equal(1, PlayerPrefs.GetInt("Arena CCar Jeep Count"));
        Assert.Equal(9, Find("CCar Jeep").layer);
        Editor.CancelObject();
        // One frame lets the cancelled tree be destroyed before the test checks that it is gone.
        Frame();
        Assert.Equal(0, PlayerPrefs.GetInt("Arena Tree Count"));
        Assert.False(Shown("Tree"));
        Assert.True(Shown("EditorCanvas/EditButton"));
    }

    [Fact]
    public void EditingAnObjectOverwritesTheEntryAtItsPreviousPosition()
    {
        OpenWith("Tree", (-6, -16), (4, -20));
        Editor.EditObjects();
        Assert.True(Shown("EditorCanvas/BackButton"));
        // Tapping the second tree at (4, -20) selects it for editing; the drag moves it to (8,
        // -24) and the new position overwrites index 1 while rotation stays 90.
        Tap(new Vector3(4, 0, -20));
        Assert.True(Shown("EditorCanvas/AcceptButton"));
        Assert.True(Shown("EditorCanvas/RotateButton"));
        Drag(new Vector3(0, 0, -30), new Vector3(8, 0, -24));
        Editor.AcceptChanges();
        Assert.Equal(2, PlayerPrefs.GetInt("Arena Tree Count"));
        Assert.Equal((-6, -16, 90), Saved("Tree", 0));
        Assert.Equal((8, -24, 90), Saved("Tree", 1));
    }

    [Fact]
    public void DeletingAnObjectRemovesItsEntryAndShiftsTheLaterOnes()
    {
        OpenWith("Tree", (-6, -16), (4, -20), (10, -30));
        Editor.DeleteObjects();
        // Deleting the middle of three entries shifts (10, -30) from index 2 down to index 1 and
        // drops Count to 2.
        Tap(new Vector3(4, 0, -20));
        // A tap far from any object at (300, 0, 100) is expected to delete nothing.
        Tap(new Vector3(300, 0, 100));
        Editor.BackToMainMenu();
        Frame();
        Assert.Equal(2, PlayerPrefs.GetInt("Arena Tree Count"));
        Assert.Equal((-6, -16, 90), Saved("Tree", 0));
        Assert.Equal((10, -30, 90), Saved("Tree", 1));
        // Three BoxColliders remain in the scene; after the one the assertion subtracts, two are
        // left, matching the two remaining trees.
        Assert.Equal(2, Object.FindObjectsOfType<BoxCollider>().Length - 1);
        Assert.True(Shown("EditorCanvas/EditButton"));
        Assert.False(Shown("EditorCanvas/BackButton"));
    }

    [Fact]
    public void APlacedLayoutComesBackAfterTheEditorReloads()
    {
        OpenWith("Tree");
        Editor.CreateObject("Tree");
        Drag(new Vector3(0, 0, -10), new Vector3(-5, 0, -14));
        Editor.AcceptChanges();
        // ReturnToEditor reloads the scene, so the tree must be rebuilt from the saved keys, and
        // the reload counts one towards adsCounter.
        Editor.ReturnToEditor();
        Frame();
        Assert.Equal(new Vector3(-5, 0, -14).ToString(), Find("Tree").transform.position.ToString());
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));
    }

    [Fact]
    public void PanningMovesTheCameraAgainstTheFingerWithinItsBounds()
    {
        OpenWith("Tree");
        // A 100-pixel swipe to the right moves the camera 4 units left, opposite to the finger.
        Scenes.Touch(new Vector2(600, 300), new Vector2(700, 300));
        Assert.Equal(-4, Camera.main.transform.position.x, 3);
        // The next frame clamps a camera placed outside the bounds; the two cases show x kept in
        // -42..18 and z in -54..-10, with y left at 25.
        Camera.main.transform.position = new Vector3(100, 25, -100);
        Frame();
        Assert.Equal(new Vector3(18, 25, -54).ToString(), Camera.main.transform.position.ToString());
        Camera.main.transform.position = new Vector3(-100, 25, 0);
        Frame();
        Assert.Equal(new Vector3(-42, 25, -10).ToString(), Camera.main.transform.position.ToString());
    }

    [Theory]
    [InlineData(true, 1f, 0f, false)]
    [InlineData(false, 0.5f, 90f, true)]
    public void PlayLevelSplitsTheScreenForTwoPlayers(bool onePlayer, float width, float dutch, bool secondShown)
    {
        OpenWith("Tree");
        Editor.PlayerCountChoice(onePlayer);
        // The "1PlayerButton" pawn is fully opaque when one player is chosen and half transparent
        // for two.
        Assert.Equal(onePlayer ? 1 : 0.5f, Get<UnityEngine.UI.Image>("EditorCanvas/1PlayerButton/Pawn").color.a);
        Editor.PlayLevel();
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("EditorCanvas"));
        // While playing, no camera tagged MainCamera is active; each player's own camera renders
        // instead.
        Assert.Null(Camera.main);
        // With two players, each camera takes half the screen width and the first virtual camera
        // gets a 90 degree dutch, presumably to turn the view.
        Assert.Equal(width, Get<Camera>("Player 1/Camera").rect.width);
        Assert.Equal(dutch, Get<CinemachineVirtualCamera>("Player 1/VirtualCamera").m_Lens.Dutch);
        Assert.Equal(secondShown, Shown("Player 2/Camera"));
        Assert.Equal(secondShown, Shown("GameCanvas/JoystickWalk 2"));
        Assert.False(Shown("GameCanvas/ActionButton"));
    }

    [Fact]
    public void PauseThenGameEndReturnsToTheFrozenEditor()
    {
        OpenWith("Tree", (3, -20));
        Editor.PlayLevel();
        Editor.GamePause();
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("GameCanvas/JoystickWalk"));
        Editor.GamePause();
        Assert.Equal(1, Time.timeScale);
        // Once GameEnd runs, the following GamePause is expected to have no effect.
        Editor.GameEnd();
        Editor.GamePause();
        Wait(0.5f);
        // Half a second after the end, the game runs in slow motion at 0.2; by 3.5 seconds it is
        // back in the frozen editor, and the return counts one towards adsCounter.
        Assert.Equal(0.2f, Time.timeScale);
        Wait(3);
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("EditorCanvas"));
        Assert.True(Shown("Tree"));
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));

        Editor.ReturnToMenu();
        Frame();
        Assert.Equal("Menu", Scene);
        Assert.Equal(1, Time.timeScale);
    }
}
