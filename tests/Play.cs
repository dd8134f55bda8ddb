// Drives the scripts as the example host does: scenes from Scenes.cs, frames from the engine
// stand-in. Every test starts from a fresh process state, so the tests run one at a time.
using System;
using System.IO;
using System.Reflection;
using CompleteProject;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    static Play() => Scenes.Register();

    /// <summary>Clears what survives a scene load (static fields, PlayerPrefs, matches) and loads the scene.</summary>
    public static void Load(string scene, string playMode = "Snowballs Mode", string gameMode = "PvP")
    {
        PlayerPrefs.DeleteAll();
        NetworkMatch.rooms.Clear();
        StoreStandIn.Paid = false;
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f;
        Set(typeof(GameManager), "_isFirstTime", true);
        Set(typeof(GameManager), "_isShowedNormalVideo", false);
        Set(typeof(GameManager), "_player1_WinCount", 0);
        Set(typeof(GameManager), "_player2_WinCount", 0);
        Set(typeof(EditorManagerScript), "_isShowedNormalVideo", false);
        Set(typeof(EditorManagerScript), "_levelName", "Arena");
        Set(typeof(MenuNetworkManager), "_leaveLobby", false);
        Set(typeof(PurchaseManager), "m_StoreController", null);
        Set(typeof(PurchaseManager), "m_StoreExtensionProvider", null);
        (Scenes.PlayModeName, Scenes.GameMode) = (playMode, gameMode);
        Go(scene);
    }

    /// <summary>Loads a scene without clearing anything, as a script's LoadScene would.</summary>
    public static void Go(string scene)
    {
        SceneManager.LoadScene(scene);
        Engine.Frame(0);
    }

    static void Set(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);

    public static T Get<T>(string path) => Find(path).GetComponent<T>();
    public static GameObject Find(string path) => GameObject.Find(path);
    public static bool Shown(string path) => GameObject.Find(path) != null;
    public static string Text(string path) => Get<Text>(path).text;
    public static string Scene => SceneManager.GetActiveScene().name;

    public static void Wait(float seconds) => Engine.Run(seconds);
    public static void Frame() => Engine.Frame(0);

    /// <summary>Runs the action with the console captured and returns what was written.</summary>
    public static string Log(Action action)
    {
        TextWriter before = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(before); }
        return log.ToString();
    }

    public static void Tap(Vector3 world) => Scenes.Touch(Screen(world), Screen(world));
    public static void Drag(Vector3 fromWorld, Vector3 toWorld) => Scenes.Touch(Screen(fromWorld), Screen(toWorld));
    static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
}
