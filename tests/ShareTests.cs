/*
 * Tests sharing and screenshots, the remover zone and a few small behaviours, each test in its own
 * session. PngSize reads a written image's width and height from its PNG header. The share test
 * checks that the watermark is on and the buttons are hidden before the capture runs, and that
 * after one frame the share call is printed, a 960×540 image is written and the screen is
 * restored. The screenshot test expects 1920×1080 images from the S key and from a click on the
 * splash level, where time is stopped. HoverTargetProbe records the mover's arrival message so a
 * test can assert it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ShareTests {
    /// <summary>
    /// A PNG starts with an 8-byte signature, followed by the IHDR chunk's 4-byte length and 4-byte
    /// type. Width and height are therefore big-endian at bytes 16–19 and 20–23; for example, width
    /// 960 is stored as 0, 0, 3, 192.
    /// </summary>
    static int[] PngSize(string path) {
        byte[] png = File.ReadAllBytes(path);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[0..4]);
        return new[] { png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23] };
    }

    [Fact]
    public void SharingTheResultWritesTheScreenAsPngAndMakesTheShareCall() {
        string dir = Play.TempDir();
        using (Session session = new Session(dir)) {
            Play.Throw(session);
            float score = Score.Instance.score;
            session.Execute("send ResultWindow ShareResults");
            // Straight after ShareResults and before any frame runs, the watermark is on and the
            // buttons are gone, so that the capture shows the watermark without the buttons.
            Assert.True(GameManager.Instance.watermarkText.activeSelf);
            Assert.Null(Session.Find("Buttons"));
            // Console2 captures what the next frame prints, which is where the share call appears
            // as a Java call line.
            string printed = Console2.Output(session, "wait 0.1");
            // The expected line holds the title, a message with the score at two decimals, and the
            // full path of the written image.
            Assert.Contains("Java: com.selsaren.share.Share.LaunchShare(Share Javelin Result, I threw " + string.Format("{0:0.00}", score) + " meters in Javelin Masters., " + Path.Combine(dir, "JavelinResult.png") + ", )", printed);
            Assert.Equal(new[] { 960, 540 }, PngSize(Path.Combine(dir, "JavelinResult.png")));
            Assert.True(Session.Find("Buttons") != null);
            Assert.False(GameManager.Instance.watermarkText.activeSelf);

            // Calling the completion handler directly, with no new capture taken, makes it log the
            // null texture error.
            GameManager.Instance.ShareResultsScreenshotCompleted();
            Assert.Contains("Error: Screenshot texture is null", Engine.log);
        }
    }

    [Fact]
    public void TheSKeyAndAClickOnTheSplashScreenWriteDoubleSizeScreenshots() {
        string dir = Play.TempDir();
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.2");
            session.Execute("key S");
            session.Execute("wait 0.1");
            // The S key writes twice the share image's size, 1920×1080 against 960×540.
            Assert.Equal(new[] { 1920, 1080 }, PngSize(Path.Combine(dir, "screenshot.png")));
        }
        // The first screenshot is deleted so that the size check below must see a file written by
        // the click.
        File.Delete(Path.Combine(dir, "screenshot.png"));
        using (Session session = new Session(dir, level: 1)) {
            session.Execute("wait 0.1");
            // On the splash level Time.time does not advance over half a second, so the click
            // below is the only thing that produces the screenshot.
            float stopped = Time.time;
            session.Execute("wait 0.5");
            Assert.Equal(stopped, Time.time);
            session.Execute("mouse");
            session.Execute("wait 0.1");
            Assert.Equal(new[] { 1920, 1080 }, PngSize(Path.Combine(dir, "screenshot.png")));
        }
    }

    [Fact]
    public void ThePlayerInTheRemoverZoneIsDestroyedAndTheLevelReloads() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.5");
            GameObject man = GameObject.Find("JavelinMan");
            // ThrowLineX + 270 places the man inside the remover zone.
            man.transform.position = new Vector3(Levels.ThrowLineX + 270, 1, 0);
            session.Execute("wait 0.1");
            // Unity's bool conversion is false for a destroyed object, so this asserts that the
            // man was destroyed.
            Assert.False(man);
            Assert.False(Camera.main.GetComponent<FollowPlayer>().enabled);
            Assert.Null(GameObject.FindGameObjectWithTag("HealthBar"));
            GameObject splash = GameObject.Find("Splash(Clone)");
            // The splash is spawned where the man was removed, within one decimal, and is drawn on
            // the foreground layer.
            Assert.Equal(Levels.ThrowLineX + 270, splash.transform.position.x, 1);
            Assert.Equal("Foreground", splash.GetComponent<Renderer>().sortingLayerName);
            // After two seconds the level has reloaded, with a new JavelinMan and camera follow on
            // again.
            session.Execute("wait 2");
            Assert.True(GameObject.Find("JavelinMan"));
            Assert.True(Camera.main.GetComponent<FollowPlayer>().enabled);
        }
    }
}

/// <summary>
/// Unity delivers the OnHoverTargetReached message to this component by method name, which sets the
/// flag the mover test asserts.
/// </summary>
public class HoverTargetProbe : MonoBehaviour {
    public bool reached;
    void OnHoverTargetReached() { reached = true; }
}

public class SmallBehaviourTests {
    [Fact]
    public void TheMoverAnimatesItsScaleAndReachesItsTarget() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.1");
            GameObject button = GameManager.Instance.helpButton.gameObject;
            SimpleObjectMover mover = button.GetComponent<SimpleObjectMover>();
            HoverTargetProbe probe = button.AddComponent<HoverTargetProbe>();
            float largest = 0;
            // 90 frames of about 1/60 s cover roughly 1.5 s of the button's scale pulse, and the
            // peak x scale is expected to lie between 1.2 and 1.25.
            for (int i = 0; i < 90; i++) {
                session.Execute("wait 0.0167");
                largest = Mathf.Max(largest, button.transform.localScale.x);
            }
            Assert.InRange(largest, 1.2f, 1.25f);
            // Once the target is reached, the mover sends the message and resets its target to
            // zero, as asserted below.
            mover.hoverTargetPosition = new Vector2(3, -2);
            session.Execute("wait 2");
            Assert.True(probe.reached);
            Assert.InRange(((Vector2)button.transform.localPosition - new Vector2(3, -2)).magnitude, 0f, 0.23f);
            Assert.Equal(Vector2.zero, mover.hoverTargetPosition);
            // With no hover time left, a far target is reached in a step, not passed.
            probe.reached = false;
            mover.targetHoverTime = 0;
            mover.hoverTargetPosition = new Vector2(11, -8);
            session.Execute("wait 0.05");
            Assert.True(probe.reached);
            Assert.InRange(((Vector2)button.transform.localPosition - new Vector2(11, -8)).magnitude, 0f, 0.23f);
        }
    }

    [Fact]
    public void TheGestureReaderTellsATapFromAMove() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.1");
            List<string> calls = new List<string>();
            TouchScreenGestureReader reader = GameManager.Instance.gestureReader;
            reader.RegisterPressHandler((id, g) => calls.Add("press"));
            reader.RegisterMoveHandler((id, g) => calls.Add("move"));
            reader.RegisterTapHandler((id, n, g) => calls.Add("tap" + n));
            reader.RegisterReleaseHandler((id, g) => calls.Add(g.isMoveGesture ? "release-move" : "release"));
            // Up lands 10 pixels from down, and this is still reported as a tap with a plain
            // release.
            session.Execute("touch down 100 100");
            session.Execute("touch up 110 100");
            session.Execute("wait 0.1");
            Assert.Equal(new[] { "press", "tap1", "release" }, calls);
            calls.Clear();
            // A 200-pixel drag over two frames reports two moves, and the release is flagged as a
            // move gesture with no tap.
            session.Execute("touch down 100 100");
            session.Execute("wait 0.05");
            session.Execute("touch move 300 100");
            session.Execute("wait 0.05");
            session.Execute("touch up 300 100");
            session.Execute("wait 0.1");
            Assert.Equal(new[] { "press", "move", "move", "release-move" }, calls);
            calls.Clear();
            session.Execute("touch down 100 100");
            // The canceled touch is queued directly and reports no tap or release, so the next
            // down starts a fresh press that ends in a tap.
            Input.QueueTouch(TouchPhase.Canceled, new Vector2(100, 100));
            session.Execute("wait 0.05");
            session.Execute("touch down 100 100");
            session.Execute("touch up 100 100");
            session.Execute("wait 0.05");
            Assert.Equal(new[] { "press", "press", "tap1", "release" }, calls);
        }
    }

    [Fact]
    public void TheCameraFollowsThePlayerAndTheShadowCopiesItsText() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.2");
            // Alternating the arrow keys runs the man right, and the camera then sits at a fixed
            // offset of (0, 2, -10) from him.
            for (int i = 0; i < 4; i++) {
                session.Execute(i % 2 == 0 ? "key RightArrow" : "key LeftArrow");
                session.Execute("wait 0.25");
            }
            Vector3 offset = Camera.main.transform.position - GameObject.Find("JavelinMan").transform.position;
            Assert.True(GameObject.Find("JavelinMan").transform.position.x > 1);
            Assert.Equal(new Vector3(0, 2, -10), offset);
            GameObject title = GameObject.Find("TitleText");
            // After one short wait the shadow shows the title's new text and sits 0.005 below it.
            title.GetComponent<GUIText>().text = "Best 12.00 m";
            session.Execute("wait 0.1");
            GameObject shadow = GameObject.Find("TitleShadow");
            Assert.Equal("Best 12.00 m", shadow.GetComponent<GUIText>().text);
            Assert.Equal(title.transform.position.y - 0.005f, shadow.transform.position.y, 3);
        }
    }
}
