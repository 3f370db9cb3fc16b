using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>Plays the game through the host's commands, as a user would type them.</summary>
public static class Play {
    public static string TempDir() {
        return Path.Combine(Path.GetTempPath(), "javelin-tests", Guid.NewGuid().ToString("N"));
    }

    public static PlayerControl Player { get { return GameObject.Find("JavelinMan").GetComponent<PlayerControl>(); } }

    /// <summary>The text of a shown text mesh, by name or as "Window/Child".</summary>
    public static string Text(string path) {
        string[] parts = path.Split('/', 2);
        GameObject go = Session.Find(parts[0]);
        if (go != null && parts.Length > 1) go = go.transform.Find(parts[1])?.gameObject;
        return go == null || !go.activeInHierarchy ? null : go.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>Closes the first start's welcome window, which runs the help demo.</summary>
    public static void Welcome(Session session) {
        session.Execute("wait 0.2");
        session.Execute("key Return");
        session.Execute("wait 25");
    }

    /// <summary>Waits for a 45 degree javelin, then taps the feet in turn up to the start line.</summary>
    public static void RunUp(Session session) {
        session.Execute("wait 0.2");
        for (int i = 0; i < 200 && Mathf.Abs(Player.javelin.transform.localEulerAngles.z - 45) > 5; i++) {
            session.Execute("wait 0.0167");
        }
        for (int i = 0; i < 100 && Player.transform.position.x < Levels.ThrowStartLineX - 1.5f; i++) {
            session.Execute(i % 2 == 0 ? "tap RunRightFootButton" : "tap RunLeftFootButton");
            session.Execute("wait 0.25");
        }
    }

    /// <summary>A run-up and a throw with the throw button, then the javelin's flight.</summary>
    public static void Throw(Session session) {
        RunUp(session);
        session.Execute("press ThrowButton");
        session.Execute("wait 0.3");
        session.Execute("release ThrowButton");
        session.Execute("wait 6");
    }
}

/// <summary>A device whose locale writes a decimal comma, until disposed.</summary>
public sealed class CommaLocale : IDisposable {
    readonly CultureInfo before = CultureInfo.CurrentCulture;

    public CommaLocale() {
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
    }

    public void Dispose() { CultureInfo.CurrentCulture = before; }
}

public static class Console2 {
    /// <summary>What the commands print, as the user would read it.</summary>
    public static string Output(Session session, params string[] lines) {
        System.IO.TextWriter before = System.Console.Out;
        System.IO.StringWriter captured = new System.IO.StringWriter();
        System.Console.SetOut(captured);
        try {
            foreach (string line in lines) session.Execute(line);
        } finally {
            System.Console.SetOut(before);
        }
        return captured.ToString();
    }
}
