using System;
using System.IO;
using UnityEngine;

/// <summary>Plays the game through the host's commands, as a user would type them.</summary>
public static class Play {
    public static string TempDir() {
        return Path.Combine(Path.GetTempPath(), "javelin-tests", Guid.NewGuid().ToString("N"));
    }

    public static PlayerControl Player { get { return GameObject.Find("JavelinMan").GetComponent<PlayerControl>(); } }

    public static string Text(string name) {
        GameObject go = Session.Find(name);
        return go == null ? null : go.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>Waits for a 45 degree javelin, then taps the feet in turn up to the start line.</summary>
    public static void RunUp(Session session) {
        session.Execute("wait 1.5");
        for (int i = 0; i < 100 && Player.transform.position.x < Levels.ThrowStartLineX - 1.5f; i++) {
            session.Execute(i % 2 == 0 ? "tap RunRightFootButton" : "tap RunLeftFootButton");
            session.Execute("wait 0.25");
        }
    }

    public static void Throw(Session session, float aimSeconds = 0.3f) {
        RunUp(session);
        session.Execute("keydown Space");
        session.Execute("wait " + aimSeconds);
        session.Execute("keyup Space");
    }
}
