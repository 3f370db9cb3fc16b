/*
 * Turns text commands into a game run. The constructor resets the engine, sets the data folder and
 * the Facebook profile path, starts the local scores server and loads a level wired to that
 * server's endpoint. Execute then applies one command at a time, and Dispose stops the server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// One run of the game: a fresh engine, the stand-in scores server, the levels, and the typed
/// commands that stand for the player's input.
/// </summary>
public class Session : IDisposable {
    public readonly ScoresServer Server;

    public Session(string dataDir, string profile = null, string scoresFile = null, int level = 0) {
        Engine.Reset();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        FB.profilePath = profile;
        // The server starts before Levels.Register, which stores its endpoint, and LoadLevel runs
        // the level builder last; with no scores file given, scores.json in the data folder is
        // used.
        Server = new ScoresServer(Levels.AppId, Levels.AppKey, scoresFile ?? Path.Combine(dataDir, "scores.json"));
        Levels.Register(Server.EndPoint);
        Engine.LoadLevel(level);
    }

    /// <summary>
    /// GameObject.Find sees only active objects; the retry adds (Clone), the suffix Unity gives
    /// instantiated copies.
    /// </summary>
    public static GameObject Find(string name) {
        return GameObject.Find(name) ?? GameObject.Find(name + "(Clone)");
    }

    /// <summary>
    /// Invariant culture, so 0.5 parses the same in any locale.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    static string Describe(GameObject go) {
        tk2dTextMesh mesh = go.GetComponent<tk2dTextMesh>();
        TextMesh textMesh = go.GetComponent<TextMesh>();
        GUIText guiText = go.GetComponent<GUIText>();
        // tk2d text wins over TextMesh, which wins over GUIText. Empty or missing text gives null
        // so the object is not listed, and newlines become spaces to keep one object per line.
        string text = mesh != null ? mesh.text : textMesh != null ? textMesh.text : guiText?.text;
        return string.IsNullOrEmpty(text) ? null : go.name + ": " + text.Replace("\n", " ");
    }

    /// <summary>Runs one command line; returns false once the game has quit.</summary>
    public bool Execute(string line) {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing but still report the quit state.
        if (words.Length == 0 || words[0].StartsWith("#")) return !Engine.quitRequested;
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0]) {
            case "wait": Engine.Run(Number(arg)); break;
            case "key": Input.QueueKeyPress(Input.ParseKey(arg)); break;
            case "keydown": Input.QueueKeyDown(Input.ParseKey(arg)); break;
            case "keyup": Input.QueueKeyUp(Input.ParseKey(arg)); break;
            case "mouse": Input.QueueMouseClick(); break;
            case "touch":
                // down gives Began, up gives Ended and any other word gives Moved; words 2 and 3
                // are the screen x and y.
                TouchPhase phase = arg == "down" ? TouchPhase.Began : arg == "up" ? TouchPhase.Ended : TouchPhase.Moved;
                Input.QueueTouch(phase, new Vector2(Number(words[2]), Number(words[3])));
                break;
            case "tap": case "press": case "release": case "send": case "where":
                GameObject target = Find(arg);
                if (target == null) {
                    Console.WriteLine("No active object named " + arg);
                    break;
                }
                tk2dUIItem item = target.GetComponent<tk2dUIItem>();
                Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
                if (words[0] == "send") target.SendMessage(words[2]);
                else if (words[0] == "where") Console.WriteLine(arg + " " + Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y));
                else if (item == null) Console.WriteLine(arg + " is not a button");
                else {
                    // tap presses then releases, press only presses and release only releases,
                    // each at the object's screen point.
                    if (words[0] != "release") item.Press(new tk2dUITouch(TouchPhase.Began, 0, screen, Vector2.zero, 0));
                    if (words[0] != "press") item.Release();
                }
                break;
            case "texts":
                foreach (GameObject go in Engine.SceneObjects().Where(g => g.activeInHierarchy)) {
                    string text = Describe(go);
                    if (text != null) Console.WriteLine(text);
                }
                break;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return !Engine.quitRequested;
    }

    public void Dispose() { Server.Dispose(); }
}
