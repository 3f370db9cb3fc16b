/*
 * Drives the game's menu windows through a Session with tap, send, key and touch commands and
 * checks what each button opens, pauses, saves or prints. Screen positions come from
 * Camera.main.WorldToScreenPoint, so touches land on objects where the camera shows them, and
 * Console2.Output captures what a command prints, such as opened links. Tests that reuse a folder
 * in a second Session check what is kept for the next start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests {
    static bool Shown(string name) { return Session.Find(name) != null; }

    static Vector3 Screen(string name) {
        return Camera.main.WorldToScreenPoint(Session.Find(name).transform.position);
    }

    static void Touch(Session session, string phase, Vector3 at) {
        // Coordinates are written with the invariant culture, so the decimal separator is a dot
        // whatever the machine's locale.
        session.Execute("touch " + phase + " " + at.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + at.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Opens the game menu and presses one of its buttons by message, with a second's wait after
    /// each step so the windows can finish opening and closing.
    /// </summary>
    static void OpenMenuAnd(Session session, string button) {
        session.Execute("tap GameMenuButton");
        session.Execute("wait 1");
        session.Execute("send GameMenuWindow " + button);
        session.Execute("wait 1");
    }

    [Fact]
    public void TheGameMenuPausesPlayAndItsButtonsReachTheirWindows() {
        using (Session session = new Session(Play.TempDir())) {
            Play.Welcome(session);
            session.Execute("key Escape");
            session.Execute("wait 1");
            // Escape opens the menu, shows an ad and pauses play: the throw button is hidden and
            // the player is disabled.
            Assert.True(GameManager.Instance.IsGameMenuOn());
            Assert.True(AdManager.Instance.showing);
            Assert.False(Shown("ThrowButton"));
            Assert.False(Play.Player.enabled);

            session.Execute("send GameMenuWindow Continue");
            session.Execute("wait 0.1");
            // Continue does not bring the controls back at once: they are still hidden after 0.1
            // seconds and back after 0.7.
            Assert.False(Shown("ThrowButton"));
            session.Execute("wait 0.6");
            Assert.True(Shown("ThrowButton"));
            Assert.True(Play.Player.enabled);
            Assert.False(GameManager.Instance.IsGameMenuOn());
            // A second Escape shows the menu can be opened again after it has been closed.
            session.Execute("key Escape");
            session.Execute("wait 1");
            Assert.True(GameManager.Instance.IsGameMenuOn());
            session.Execute("send GameMenuWindow Continue");
            session.Execute("wait 1");

            session.Execute("tap GameMenuButton");
            session.Execute("wait 1");
            Assert.Contains("OpenURL: market://search?q=pub:Selsaren", Console2.Output(session, "send GameMenuWindow SelsarenGames"));
            session.Execute("send GameMenuWindow GameInfo");
            session.Execute("wait 1");
            Assert.Equal("Javelin Masters 1.4.2", Play.Text("GameInfoWindow/Heading"));
            Assert.Contains("OpenURL: http://www.game-site.example/privacypolicy.php", Console2.Output(session, "send GameInfoWindow PrivacyPolicy"));
            session.Execute("send GameInfoWindow Continue");
            session.Execute("wait 1");
            Assert.False(Shown("GameInfoWindow"));
            Assert.True(Shown("ThrowButton"));

            session.Execute("tap GameMenuButton");
            session.Execute("wait 1");
            // The exit button is expected to make Execute return false.
            Assert.False(session.Execute("send GameMenuWindow ExitGame"));
        }
    }

    [Fact]
    public void SettingsToggleTheSoundAndHideLogoutForAnUnknownPlayer() {
        using (Session session = new Session(Play.TempDir())) {
            Play.Welcome(session);
            OpenMenuAnd(session, "Settings");
            Assert.True(Shown("SettingsWindow"));
            // Opening Settings closes the game menu, and the logout button stays hidden because no
            // player has logged in.
            Assert.False(GameManager.Instance.IsGameMenuOn());
            Assert.False(Shown("LogoutButton"));
            // Two toggles turn the sound off and then back on.
            Assert.Contains("Audio: volume 0", Console2.Output(session, "send SettingsWindow ToggleSounds"));
            Assert.Contains("Audio: volume 1", Console2.Output(session, "send SettingsWindow ToggleSounds"));
            session.Execute("send SettingsWindow Continue");
            session.Execute("wait 1");
            Assert.False(Shown("SettingsWindow"));
            Assert.True(Play.Player.enabled);
        }
    }

    [Fact]
    public void AdjustedControlsAreSavedAndPlacedAtTheNextStart() {
        string dir = Play.TempDir();
        Vector3 moved;
        using (Session session = new Session(dir)) {
            Play.Welcome(session);
            OpenMenuAnd(session, "AdjustControls");
            Assert.True(GameManager.Instance.adjustingControls);
            // Drags the throw button by -200 pixels in x and +60 in y through down, move and up
            // touches; the asserts compare after rounding to whole pixels.
            Vector3 start = Screen("ThrowButton");
            Touch(session, "down", start);
            session.Execute("wait 0.1");
            Touch(session, "move", start + new Vector3(-200, 60, 0));
            session.Execute("wait 0.1");
            Touch(session, "up", start + new Vector3(-200, 60, 0));
            session.Execute("wait 0.1");
            moved = Screen("ThrowButton");
            Assert.Equal(start.x - 200, moved.x, 0);
            Assert.Equal(start.y + 60, moved.y, 0);
            session.Execute("send ControlsAdjustWindow Continue");
            session.Execute("wait 1");
            Assert.False(GameManager.Instance.adjustingControls);
        }
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.5");
            // The new session must place the button where it was dragged, so the adjusted position
            // has to have been saved.
            Assert.Equal(moved.x, Screen("ThrowButton").x, 0);
            Assert.Equal(moved.y, Screen("ThrowButton").y, 0);
        }
    }

    [Fact]
    public void TheSuperSkillWindowExplainsTheSkillParts() {
        using (Session session = new Session(Play.TempDir())) {
            Play.Welcome(session);
            Play.Throw(session);
            float best = GameManager.Instance.AlltimeBestResult;
            session.Execute("send ResultWindow Continue");
            session.Execute("wait 1");
            // With only one throw, both explanation parts, alltime best and today, equal best, and
            // the total is round(2 * best): a best of 60.4 shows 121 while each part shows +60.
            Assert.Equal("Super Skill: " + Mathf.RoundToInt(2 * best), Play.Text("SuperSkillText"));
            session.Execute("tap SuperSkillInfoButton");
            session.Execute("wait 1");
            string text = Play.Text("SuperSkillWindow/Explanation");
            Assert.StartsWith("Train to max up your Super Skill!", text);
            Assert.EndsWith("Alltime best +" + Mathf.RoundToInt(best) + ". Today +" + Mathf.RoundToInt(best) + ".", text);
            session.Execute("send SuperSkillWindow Continue");
            session.Execute("wait 1");
            Assert.False(Shown("SuperSkillWindow"));
        }
    }

    [Fact]
    public void TheCountryListScrollsByDragAndAQuickTapOnAFlagSetsTheCountry() {
        string dir = Play.TempDir();
        System.IO.Directory.CreateDirectory(dir);
        string profile = System.IO.Path.Combine(dir, "profile.json");
        // The hometown gives NO, which must survive the long press and the drags below.
        System.IO.File.WriteAllText(profile, "{\"id\": \"100\", \"name\": \"Sam Sample\", \"hometown\": {\"name\": \"Oslo, Norway\"}}");
        using (Session session = new Session(dir, profile)) {
            Play.Welcome(session);
            GameManager.Instance.Loginfb();
            OpenMenuAnd(session, "Continue");
            session.Execute("tap CountryButton");
            session.Execute("wait 1");
            List<CountrySelectionEntry> entries = GameManager.Instance.countrySelectionWindow.countrySelectionList.entries;
            // The list holds every country code once, in ordinal order.
            Assert.Equal(CountryArrays.Abbreviations.OrderBy(c => c, System.StringComparer.Ordinal), entries.Select(e => e.GetCountryCode()));

            Transform finland = entries.First(e => e.GetCountryCode() == "FI").transform;
            Vector3 first = Camera.main.WorldToScreenPoint(entries[0].transform.position);
            // A press held for half a second on the first flag is not a quick tap and must not
            // pick its country.
            Touch(session, "down", first);
            session.Execute("wait 0.5");
            Touch(session, "up", first);
            session.Execute("wait 0.1");
            // The zone is 8 units (216 pixels) high around its centre; a drag starts on a flag in its third row.
            Vector3 zone = Screen("ScrollZone"), from = Camera.main.WorldToScreenPoint(entries[14].transform.position);
            // Finland starts more than 216 pixels below the zone's centre, so scrolling is needed
            // to reach it.
            Assert.True(Camera.main.WorldToScreenPoint(finland.position).y < zone.y - 216);
            // Each round swipes 200 pixels up from the flag at entries[14], at most 10 rounds,
            // until Finland is level with or above the zone's centre.
            for (int i = 0; i < 10 && Camera.main.WorldToScreenPoint(finland.position).y < zone.y; i++) {
                Touch(session, "down", from);
                session.Execute("wait 0.05");
                Touch(session, "move", from + new Vector3(0, 200, 0));
                Touch(session, "up", from + new Vector3(0, 200, 0));
                session.Execute("wait 0.1");
            }
            Assert.Equal("NO", GameManager.Instance.PlayerCountryCode);

            Vector3 at = Camera.main.WorldToScreenPoint(finland.position);
            // Finland must now lie between the zone's centre and 216 pixels above it before the
            // quick tap.
            Assert.InRange(at.y, zone.y, zone.y + 216);
            // Down and up with no wait between them make a quick tap, which must set FI, close the
            // window and swap the flag sprite.
            Touch(session, "down", at);
            Touch(session, "up", at);
            session.Execute("wait 1");
            Assert.Equal("FI", GameManager.Instance.PlayerCountryCode);
            Assert.False(Shown("CountrySelectionWindow"));
            Assert.Equal("CountryFlag-fi", GameManager.Instance.countryButton.transform.Find("Flag").GetComponent<SpriteRenderer>().sprite.name);
        }
        // After the session ends, the chosen country is found in PlayerPrefs.json under PCC.
        Assert.Contains("\"PCC\":\"s:FI\"", System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "PlayerPrefs.json")));
    }

    [Fact]
    public void TheRateWindowAsksOnALaterStartAndRatingIsSaved() {
        string dir = Play.TempDir();
        using (Session session = new Session(dir)) {
            Play.Welcome(session);
            OpenMenuAnd(session, "AdjustControls");
            // One session that opens and closes the controls window is enough for the next start
            // to ask for a rating.
            session.Execute("send ControlsAdjustWindow Continue");
        }
        string prefs = System.IO.Path.Combine(dir, "PlayerPrefs.json");
        using (Session session = new Session(dir)) {
            session.Execute("wait 0.1");
            Assert.True(GameManager.Instance.askRating);
            // Six rounds of a run tap and a restart; the throw count stops at 5 with the rate
            // window up, and closing the window moves it on to 6.
            for (int i = 0; i < 6; i++) {
                session.Execute("wait 0.5");
                session.Execute("tap RunRightFootButton");
                session.Execute("wait 0.3");
                session.Execute("tap RestartButton");
            }
            session.Execute("wait 1");
            Assert.Equal(5, GameManager.Instance.GetThrowNumber());
            Assert.True(Shown("RateWindow"));
            Assert.Contains("OpenURL: market://details?id=com.selsaren.javelin", Console2.Output(session, "send RateWindow RateGame"));
            // Rating clears askRating, and the cleared flag is saved as AR in PlayerPrefs.json.
            Assert.False(GameManager.Instance.askRating);
            Assert.Contains("Java: com.selsaren.share.Share.LaunchFacebook(examplepage, YOUR_FACEBOOK_PAGE_ID)", Console2.Output(session, "send RateWindow LikeGame"));
            session.Execute("send RateWindow Continue");
            session.Execute("wait 1");
            Assert.Equal(6, GameManager.Instance.GetThrowNumber());
        }
        Assert.Contains("\"AR\":\"i:0\"", System.IO.File.ReadAllText(prefs));
    }
}
