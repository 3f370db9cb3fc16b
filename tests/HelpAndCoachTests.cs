/*
 * Plays the help sequence and the coach's comments in a Session and checks the texts, faces and
 * state they leave. The coach cases go through the Comment helper, which forges the current
 * throw's record and restarts, so each distance band and piece of aim advice is reached directly
 * without a real throw.
 */
using UnityEngine;
using Xunit;

public class HelpAndCoachTests {
    [Fact]
    public void TheWelcomeWindowStartsTheHelpAndStopsTheHelpButtonsHover() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.5");
            Assert.True(Session.Find("WelcomeWindow") != null);
            Assert.True(GameManager.Instance.helpButton.GetComponent<SimpleObjectMover>().enabled);
            session.Execute("key Space");
            session.Execute("wait 1");
            Assert.True(GameManager.Instance.IsHelpOn());
            Assert.Null(Session.Find("WelcomeWindow"));
            Assert.False(GameManager.Instance.helpButton.GetComponent<SimpleObjectMover>().enabled);
        }
    }

    [Fact]
    public void TheHelpShowsItsHintsRunsAndThrowsWithoutScoring() {
        using (Session session = new Session(Play.TempDir())) {
            Play.Welcome(session);
            session.Execute("tap HelpButton");
            session.Execute("wait 0.5");
            Assert.Equal("1. Wait for a good javelin angle", Play.Text("HelpText"));
            Assert.Equal("Throw Help", Play.Text("Score"));
            session.Execute("touch down 480 270");
            session.Execute("wait 0.1");
            Assert.Equal("2. Swipe between step buttons fast", Play.Text("HelpText"));
            session.Execute("touch up 480 270");
            // Waits in half-second steps, at most 40 of them (20 seconds), until the run reaches
            // the aiming phase.
            for (int i = 0; i < 40 && Play.Player.GetCurrentThrowPhase() != PlayerControl.ThrowPhase.Aiming; i++) session.Execute("wait 0.5");
            Assert.Equal("3. Press throw button at the first line", Play.Text("HelpText"));
            session.Execute("wait 1.1");
            Assert.Equal("4. Release throw button before the red line", Play.Text("HelpText"));
            Assert.Equal(PlayerControl.ThrowPhase.Throwing, Play.Player.GetCurrentThrowPhase());
            // After the hint changes, the throw is under way while the player is still before the
            // throw line.
            Assert.True(Play.Player.transform.position.x < Levels.ThrowLineX);
            session.Execute("wait 8");
            // The help throw moves the count on to 2 but leaves the alltime best at 0, so it does
            // not score.
            Assert.Equal(2, GameManager.Instance.GetThrowNumber());
            Assert.Equal(0, GameManager.Instance.AlltimeBestResult);
            Assert.Empty(Engine.exceptions);
        }
    }

    /// <summary>
    /// Overwrites the current throw record's distance, aim error and angle, then restarts, so the
    /// coach comments on the forged values; exactly one face child under Coach must be active.
    /// </summary>
    static void Comment(Session session, float distance, float aimError, float angle, string message, string face) {
        session.Execute("wait 2.5");
        ThrowRecord record = GameManager.Instance.GetCurrentThrowRecord();
        record.throwResultDistance = distance;
        record.aimError = aimError;
        record.javelinAngle = angle;
        GameManager.Instance.RestartNow();
        session.Execute("wait 0.8");
        // The pattern is anchored, so the whole message must match, and its groups list the
        // variants the coach may pick from.
        Assert.Matches("^Coach: " + message + "$", Play.Text("CoachMessage"));
        Assert.True(GameObject.Find(face) != null, face);
        int faces = 0;
        foreach (Transform child in GameObject.Find("Coach").transform) faces += child.gameObject.activeSelf ? 1 : 0;
        Assert.Equal(1, faces);
    }

    [Fact]
    public void TheCoachCommentsTheDistanceBandAndTheAdvice() {
        using (Session session = new Session(Play.TempDir())) {
            Play.Welcome(session);
            Comment(session, 160, 0, 45, "EPIC THROW!!!!!\n", "HappyFace");
            Comment(session, 125, 0.4f, 45, "(MAGICAL|STUNNING) THROW!!!\nThrow start was a bit too late.", "HappyFace");
            // A negative aimError reads as early and a positive one as late: -1.5 gives way too
            // early, while 0.4 gave a bit too late.
            Comment(session, 85, -1.5f, 45, "Good throw!\nThrow start was way too early.", "HappyFace");
            Comment(session, 75, 0, 45, "Decent throw.\n(Work on running faster.|Try to run faster.|Run as fast as you can.)", "NeutralFace");
            Comment(session, 60, 0.8f, 45, "Throw start was way too late.", "NeutralFace");
            Comment(session, 30, 0, 10, "(Try to aim higher.|Aim higher.|Try aiming higher.)", "InstructFace");
            // Cleared so the last case can prove a sound clip is played with the advice.
            AudioSource.lastPlayedClip = null;
            Comment(session, 30, 0, 70, "(Try to aim lower.|Aim lower.|Try aiming lower.)", "InstructFace");
            Assert.NotNull(AudioSource.lastPlayedClip);
        }
    }
}
