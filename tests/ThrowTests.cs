/*
 * Tests one throw from the welcome screen to the result and the saved best, a stepped-over throw
 * that scores nothing, and the save file's checksum and version upgrades. SaveLoadTests runs
 * sessions one after another in the same dir. Between sessions it edits PlayerPrefs.json, a JSON
 * map of keys to prefixed strings such as "f:240", and then checks what the next start loads.
 * NextStartLoadsVersion3 checks the rewritten file and a clean reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ThrowTests {
    [Fact]
    public void RunUpAndThrowScoresShowsTheResultAndKeepsTheBest() {
        string dir = Play.TempDir();
        float best;
        using (new CommaLocale())
        using (Session session = new Session(dir)) {
            // The welcome window is closed before the first throw, and the game starts at throw 1
            // with no best.
            Play.Welcome(session);
            Assert.Equal(1, GameManager.Instance.GetThrowNumber());
            Assert.Equal(0, GameManager.Instance.AlltimeBestResult);
            Play.RunUp(session);
            // The Space key throws in the same way as the throw button in Play.Throw.
            session.Execute("keydown Space");
            session.Execute("wait 0.3");
            session.Execute("keyup Space");
            session.Execute("wait 6");
            best = Score.Instance.score;
            Assert.True(best > 10, "score " + best);
            // Under the comma locale a score of 47.3 shows as "47,30", and the expectation is
            // formatted the same way.
            Assert.Equal("Result " + string.Format("{0:0.00}", best) + " m", Play.Text("HeadingGolden"));
            Assert.Equal("First Result Ever " + string.Format("{0:0.00}", best) + " m!", Play.Text("BestEverGolden"));
            Assert.Equal(best, GameManager.Instance.AlltimeBestResult);

            session.Execute("key Return");
            session.Execute("wait 1");
            Assert.Equal(2, GameManager.Instance.GetThrowNumber());
            // The best flag stands at ThrowLineX plus the best distance, within three decimals.
            Assert.Equal(Levels.ThrowLineX + best, GameObject.Find("AlltimeBestFlag(Clone)").transform.position.x, 3);
            Assert.StartsWith("Coach: ", Play.Text("CoachMessage"));
            Assert.Empty(Engine.exceptions);
        }
        // A second session in the same dir, without the comma locale, must load both the all-time
        // and the today's best written by the first.
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.Equal(best, GameManager.Instance.AlltimeBestResult);
            Assert.Equal(best, GameManager.Instance.todaysBestResult);
            Assert.Equal(1, GameManager.Instance.gameStartCount);
        }
    }

    [Fact]
    public void SlidingPastTheThrowLineStepsOverAndReloadsWithNoScore() {
        using (Session session = new Session(Play.TempDir())) {
            // The throw button is held from before the run and let go while running: the later
            // press aims and does not throw at once.
            session.Execute("press ThrowButton");
            Play.RunUp(session);
            session.Execute("release ThrowButton");
            session.Execute("wait 0.1");
            session.Execute("press ThrowButton");
            // Pressing again while running ends past the line, and the score text reads "Stepped
            // over!".
            session.Execute("wait 3");
            Assert.Equal("Stepped over!", Play.Text("Score"));
            session.Execute("wait 2");
            // After the reload the throw count and the best are unchanged, and no result window is
            // open.
            Assert.Equal(1, GameManager.Instance.GetThrowNumber());
            Assert.Equal(0, GameManager.Instance.AlltimeBestResult);
            Assert.Null(Session.Find("ResultWindow"));
        }
    }
}

public class SaveLoadTests {
    /// <summary>
    /// Plays one throw in a fresh dir and returns that dir once the session has ended, with the
    /// best passed out.
    /// </summary>
    static string ThrowAndSave(out float best) {
        string dir = Play.TempDir();
        using (Session session = new Session(dir)) {
            Play.Throw(session);
            best = GameManager.Instance.AlltimeBestResult;
        }
        return dir;
    }

    /// <summary>
    /// Replaces one value in the saved prefs. Callers give it in the file's own prefixed form, such
    /// as "f:240" or "s:2".
    /// </summary>
    static void EditSave(string dir, string key, string value) {
        string file = Path.Combine(dir, "PlayerPrefs.json");
        Dictionary<string, string> prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        prefs[key] = value;
        File.WriteAllText(file, JsonSerializer.Serialize(prefs));
    }

    /// <summary>The save was written back as version 3, and the next start loads its best with no checksum error.</summary>
    static void NextStartLoadsVersion3(string dir, float best) {
        Assert.Contains("\"PrefsVersion\":\"s:3\"", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.Equal(best, GameManager.Instance.AlltimeBestResult);
            Assert.DoesNotContain(Engine.log, line => line.Contains("wrong checksum"));
        }
    }

    [Fact]
    public void AnEditedBestFailsTheChecksumAndResetsTheScores() {
        string dir = ThrowAndSave(out float best);
        // Only ATBEST is changed, so the checksum no longer matches. The load then resets the best
        // to 0, empties the super skill distances and logs the error.
        EditSave(dir, "ATBEST", "f:240");
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.Equal(0, GameManager.Instance.AlltimeBestResult);
            Assert.Empty(GameManager.Instance.superSkillDistances);
            Assert.Contains("Error: SaveLoad::LoadV3 - wrong checksum in saved game, resetting scores", Engine.log);
        }
    }

    [Fact]
    public void AVersion2SaveLoadsAndIsWrittenBackAsVersion3() {
        string dir = ThrowAndSave(out float best);
        // The save is marked as version 2. It still loads its best, and SaveLoad.Save writes it
        // back as version 3.
        EditSave(dir, "PrefsVersion", "s:2");
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.Equal(best, GameManager.Instance.AlltimeBestResult);
            SaveLoad.Save();
        }
        NextStartLoadsVersion3(dir, best);
    }

    [Fact]
    public void AVersion1SaveLoadsItsSuperSkillWithNoCheatAndIsWrittenBackAsVersion3() {
        string dir = Play.TempDir();
        Directory.CreateDirectory(dir);
        DateTime now = DateTime.Now;
        // A version 1 save holds a best of 40 and an ST entry for today, with an unpadded
        // year-month-day date. It must show Super Skill 80 without logging any Cheat event.
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), JsonSerializer.Serialize(new Dictionary<string, string> {
            ["PrefsVersion"] = "s:1", ["ATBEST"] = "f:40", ["ST"] = "s:" + now.Year + "-" + now.Month + "-" + now.Day + ":40" }));
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.Equal("Super Skill: 80", Play.Text("SuperSkillText"));
            Assert.DoesNotContain(GA.events, e => e.StartsWith("Cheat"));
            SaveLoad.Save();
        }
        NextStartLoadsVersion3(dir, 40);
    }
}
