// The example host: it plays the engine's part for the game's scenes in a console. It loads the
// scenes that Scenes.cs builds, runs frames, and turns each typed line into what a user's hand or
// the engine would do. All results come from the scripts in src/.
// Start: dotnet run --project example [-- "<mode>" <PvP|PvE> <rounds>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each typed line runs one command and then one zero-length frame, so whatever the command asked
/// for (a Start, a destroy, a scene load) has happened before the next line is read.
/// </summary>
static class Program
{
    const string Help = @"Commands (quote names with spaces, as in ""Scroll View""):
  press <path> <Method> [arg]    call a public method of a script on the object, as its button does;
                                 arg is a word, number, true/false, or the path of an object
  click <path>                   click the Button on the object
  row <text>                     click the listed row (level or room) that shows this text
  type <path> <text>             type into the InputField on the object
  touch <x> <y>                  tap the screen at a pixel (1280 x 720, origin bottom left)
  drag <x1> <y1> <x2> <y2>       touch, move and lift
  look                           where the placed objects are on the screen
  wait <seconds>                 let time pass
  other-create <name> <bet>      another online player creates a match
  other-join [name]              another online player joins the open match
  show [path]                    the active objects, their texts and states
  prefs                          the stored PlayerPrefs
  quit";

    static void Main(string[] args)
    {
        // The invariant culture makes every parse and printout use a dot for decimals whatever the
        // machine's locale, so "touch 640.5 360" and printed vectors read the same everywhere.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The three arguments are positional and each is optional; any that is missing keeps the
        // value Scenes already holds, so "dotnet run -- "Tornado Mode"" plays PvP over 3 rounds.
        Scenes.PlayModeName = args.ElementAtOrDefault(0) ?? Scenes.PlayModeName;
        Scenes.GameMode = args.ElementAtOrDefault(1) ?? Scenes.GameMode;
        Scenes.RoundCount = args.ElementAtOrDefault(2) ?? Scenes.RoundCount;
        Scenes.Register();
        // LoadScene only records the name; the Frame(0) below builds the Menu scene and calls
        // Start on its scripts, with zero time so no tween or timed wait moves on.
        SceneManager.LoadScene("Menu");
        Engine.Frame(0);
        Console.WriteLine("Scene Menu loaded; type help for the commands.");
        // Input ends at end of stream (null) or at a line that is just "quit" once trimmed.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            // A word is either a double-quoted run, taken without its quotes, or a run of
            // non-space characters: press "Scroll View/Viewport" Show 2 gives press, Scroll
            // View/Viewport, Show, 2.
            string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            try
            {
                if (words.Length > 0)
                    Do(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                // Exceptions thrown inside a method called through reflection arrive wrapped in
                // TargetInvocationException, so the inner one is shown; a missing argument shows
                // up here as an index error.
                e = e is TargetInvocationException ? e.InnerException : e;
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            }
            // This frame runs after failing commands too, so a half-done command still gets its
            // Start calls and pending loads.
            Engine.Frame(0);
        }
    }

    static void Do(string command, string[] a)
    {
        switch (command)
        {
            case "help": Console.WriteLine(Help); break;
            case "press": Press(Find(a[0]), a[1], a.Skip(2).ToArray()); break;
            case "click": Find(a[0]).GetComponent<Button>().onClick.Invoke(); break;
            case "row": Row(a[0]); break;
            case "type": Find(a[0]).GetComponent<InputField>().text = a[1]; break;
            // A tap is a drag whose two ends are equal, which makes Scenes.Touch skip its moving
            // steps.
            case "touch": Scenes.Touch(new Vector2(F(a[0]), F(a[1])), new Vector2(F(a[0]), F(a[1]))); break;
            case "drag": Scenes.Touch(new Vector2(F(a[0]), F(a[1])), new Vector2(F(a[2]), F(a[3]))); break;
            case "look": Look(); break;
            // Engine.Run cuts the time into frames of a thirtieth of a second, so "wait 2" runs 60
            // frames.
            case "wait": Engine.Run(F(a[0])); break;
            case "other-create":
                // A second NetworkMatch plays the other device; the bet must be a whole number or
                // int.Parse throws.
                new NetworkMatch().CreateMatch(a[0], 2, true, "", "", "", int.Parse(a[1]), 0, (ok, info, match) => Console.WriteLine("another player created " + a[0]));
                break;
            case "other-join": OtherJoin(a.ElementAtOrDefault(0) ?? ""); break;
            case "show": Show(a.Length > 0 ? Find(a[0]).transform : null); break;
            case "prefs":
                foreach (KeyValuePair<string, object> pref in PlayerPrefs.All)
                    Console.WriteLine($"  {pref.Key} = {pref.Value}");
                break;
            default: Console.WriteLine("error: no command " + command + "; type help"); break;
        }
    }

    static float F(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>
    /// A null from GameObject.Find becomes an error naming the path, which Main's catch prints.
    /// </summary>
    static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);

    /// <summary>Calls the named method on the first script of the object that has it.</summary>
    static void Press(GameObject target, string method, string[] args)
    {
        // Scripts are tried in GetComponents order and the first with a public instance method of
        // that name and the same number of parameters wins; two overloads sharing the name make
        // GetMethod throw.
        foreach (Component script in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = script.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
            if (m == null || m.GetParameters().Length != args.Length)
                continue;
            // A string parameter takes the word as typed; a Component parameter takes the word as
            // an object path and uses that object's first component of the parameter's type (First
            // throws when there is none); any other type goes through Convert.ChangeType, so "3"
            // becomes an int and "true" a bool.
            object[] values = m.GetParameters().Select((p, i) =>
                p.ParameterType == typeof(string) ? args[i]
                : typeof(Component).IsAssignableFrom(p.ParameterType) ? Find(args[i]).GetComponents<Component>().First(p.ParameterType.IsInstanceOfType)
                : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            m.Invoke(script, values);
            return;
        }
        throw new ArgumentException("no public method " + method + " taking " + args.Length + " argument(s) on " + target.name);
    }

    static void Row(string text)
    {
        // Only buttons named Level or Room count, and one of their child Texts must equal the text
        // exactly; the first such button found is clicked.
        Button row = UnityEngine.Object.FindObjectsOfType<Button>()
            .FirstOrDefault(b => (b.name == "Level" || b.name == "Room") && b.gameObject.GetComponentsInChildren<Text>().Any(t => t.text == text))
            ?? throw new ArgumentException("no listed row shows " + text);
        row.onClick.Invoke();
    }

    static void Look()
    {
        // The Ground's floor collider is left out, as it covers the whole view.
        foreach (BoxCollider c in UnityEngine.Object.FindObjectsOfType<BoxCollider>().Where(c => c.name != "Ground"))
        {
            // Colliders on a child part, such as the Fence's Plank, report the parent as the
            // placed object, while the screen point comes from the collider's own centre, ready to
            // paste into touch.
            Transform placed = c.transform.parent ?? c.transform;
            Vector3 seen = Camera.main.WorldToScreenPoint(c.transform.position + c.center);
            Console.WriteLine($"  {placed.name} at {placed.position}, rotated {placed.eulerAngles}: touch {seen.x:0} {seen.y:0}");
        }
    }

    static void OtherJoin(string name) =>
        new NetworkMatch().ListMatches(0, 100, name, false, 0, 0, (ok, info, matches) =>
        {
            // The first match with a free seat is joined, whatever its bet.
            MatchInfoSnapshot open = matches.FirstOrDefault(m => m.currentSize < m.maxSize) ?? throw new ArgumentException("no open match");
            new NetworkMatch().JoinMatch(open.networkId, "", "", "", 0, 0, (joined, why, match) => Console.WriteLine(joined ? "another player joined " + open.name : "error: " + why));
        });

    static void Show(Transform under)
    {
        Console.WriteLine($"scene: {SceneManager.GetActiveScene().name}   time scale: {Time.timeScale}");
        // Without a path every root object of the active scene is printed; with one, only that
        // object's subtree.
        IEnumerable<Transform> tops = under != null ? new[] { under } : SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.transform);
        foreach (Transform top in tops)
            Print(top, 1);
    }

    static void Print(Transform t, int depth)
    {
        // activeSelf is checked, so an inactive object hides its whole subtree from the listing.
        if (!t.gameObject.activeSelf)
            return;
        string line = new string(' ', depth * 2) + t.name;
        // The switch takes the first pattern that fits, so Text and InputField must stay above
        // Graphic, which they derive from; an Image falls to Graphic and only shows an alpha below
        // 1.
        foreach (Component c in t.gameObject.GetComponents<Component>())
            line += c switch
            {
                Text text => $" \"{text.text}\"" + (text.color.a < 1 ? $" (alpha {text.color.a:0.##})" : ""),
                InputField field => $" [input \"{field.text}\"]",
                Button button => button.interactable ? "" : " (not interactable)",
                Graphic g => g.color.a < 1 ? $" (alpha {g.color.a:0.##})" : "",
                SpriteRenderer sprite => sprite.color.a < 1 ? $" (alpha {sprite.color.a:0.##})" : " (shown)",
                RectTransform rect => (rect.localPosition.magnitude > 0 ? $" at {rect.position}" : "")
                                      + (rect.anchoredPosition.magnitude > 0 ? $" anchored {rect.anchoredPosition}" : ""),
                Camera camera => $" (rect {camera.rect})",
                _ => ""
            };
        Console.WriteLine(line);
        // Children are listed in their sibling order, two spaces deeper per level.
        for (int i = 0; i < t.childCount; i++)
            Print(t.GetChild(i), depth + 1);
    }
}
