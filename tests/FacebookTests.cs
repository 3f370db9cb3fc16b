/*
 * Runs the game in a Session fed with a profile JSON file and checks what the profile login takes
 * from it: the player's id, name and country, the friends and their scores, the invites, logout
 * and failed logins. Each test works in its own Play.TempDir, and a second Session on the same
 * folder stands for the next start of the game.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class FacebookTests {
    /// <summary>
    /// Friend 200 has the game installed and 300 has not; the invite test expects only 300 to be
    /// invited.
    /// </summary>
    const string Friends = "\"friends\": {\"data\": [{\"id\": \"200\", \"name\": \"Pia Player\", \"installed\": true}, {\"id\": \"300\", \"name\": \"Nina Newcomer\"}]}";

    /// <summary>
    /// places is pasted straight in front of the friends object, so a non-empty value must end with
    /// a comma and a space to keep the JSON valid, as the hometown fragments below do.
    /// </summary>
    static string WriteProfile(string dir, string places, string friends = Friends) {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, "profile.json");
        File.WriteAllText(path, "{\"id\": \"100\", \"name\": \"Sam Sample\", " + places + friends + "}");
        return path;
    }

    /// <summary>
    /// The waits around Loginfb give the start-up and the login's own steps time to finish before
    /// anything is asserted.
    /// </summary>
    static void Login(Session session) {
        session.Execute("wait 0.5");
        GameManager.Instance.Loginfb();
        session.Execute("wait 0.5");
    }

    [Fact]
    public void LoginTakesTheProfileCountryAndFriendScoresAndIsKeptForTheNextStart() {
        string dir = Play.TempDir();
        string profile = WriteProfile(dir, "\"hometown\": {\"name\": \"Tampere, Finland\"}, ");
        // The d field of this scores.json entry is what FriendTop must show as the name, not the
        // name the profile gives friend 200.
        File.WriteAllText(Path.Combine(dir, "scores.json"), "[{\"sct\":\"friendtop\",\"pid\":\"200\",\"s\":42.5,\"d\":\"Pia P, SE\"}]");
        using (Session session = new Session(dir, profile)) {
            Login(session);
            GameManager gm = GameManager.Instance;
            Assert.Equal("100", gm.PlayerId);
            Assert.Equal("Sam Sample", gm.PlayerName);
            Assert.Equal("FI", gm.PlayerCountryCode);
            Assert.NotNull(gm.countryButton.transform.Find("Flag").GetComponent<SpriteRenderer>().sprite);
            Assert.True(gm.IsFriend("200"));
            Assert.True(gm.IsPlayerLoggedIn());
            Assert.Equal("Pia P, SE", gm.FriendTop.GetName(0));
        }
        // No login call in this session: the player must still be logged in from the state the
        // first session left in the same folder.
        using (Session session = new Session(dir, profile)) {
            session.Execute("wait 0.5");
            Assert.Equal("100", GameManager.Instance.PlayerId);
            Assert.True(GameManager.Instance.IsPlayerLoggedIn());
        }
    }

    [Fact]
    public void TheLocationStandsInForTheHometownAndNoKnownPlaceAsksForTheCountry() {
        string dir = Play.TempDir();
        using (Session session = new Session(dir, WriteProfile(dir, "\"hometown\": {\"name\": \"Springfield\"}, \"location\": {\"name\": \"Oslo, Norway\"}, "))) {
            Login(session);
            Assert.Equal("NO", GameManager.Instance.PlayerCountryCode);
        }
        string other = Play.TempDir();
        using (Session session = new Session(other, WriteProfile(other, "\"location\": {\"name\": \"Atlantis\"}, "))) {
            Login(session);
            session.Execute("wait 0.1");
            // Neither place names a known country, so the code stays null and the country
            // selection window must be open.
            Assert.Null(GameManager.Instance.PlayerCountryCode);
            Assert.True(GameManager.Instance.countrySelectionWindow.gameObject.activeSelf);
        }
    }

    [Fact]
    public void InvitesAreKeptUntilTheFriendJoins() {
        string dir = Play.TempDir();
        string profile = WriteProfile(dir, "");
        using (Session session = new Session(dir, profile)) {
            Login(session);
            GameManager.Instance.InviteFriends();
            Assert.Equal(new[] { "300" }, new List<string>(GameManager.Instance.pendingInvites.Keys));
            // Marks 300 as installed in the profile file, so the next login sees the invited
            // friend as joined and moves them out of the pending invites.
            File.WriteAllText(profile, File.ReadAllText(profile).Replace("\"Nina Newcomer\"", "\"Nina Newcomer\", \"installed\": true"));
            session.Execute("wait 10");
            GameManager.Instance.Loginfb();
            session.Execute("wait 0.5");
            Assert.Empty(GameManager.Instance.pendingInvites);
            Assert.Equal(new[] { "300" }, GameManager.Instance.joinedInvitedFriends.ToArray());
        }
    }

    [Fact]
    public void LogoutGoesBackToMeAndNoProfileFailsTheLogin() {
        string dir = Play.TempDir();
        using (Session session = new Session(dir, WriteProfile(dir, "\"hometown\": {\"name\": \"Tampere, Finland\"}, "))) {
            Login(session);
            GameManager.Instance.LogoutPlayer();
            session.Execute("wait 0.5");
            Assert.Equal("Me", GameManager.Instance.PlayerId);
            Assert.Null(GameManager.Instance.PlayerCountryCode);
            Assert.False(GameManager.Instance.IsFriend("200"));
            Assert.True(GameManager.Instance.worldTopFetched);
        }
        // A Session with no profile path must fail the login and record the failed login event.
        using (Session session = new Session(Play.TempDir())) {
            Login(session);
            Assert.Contains("Facebook:LoginFailed", GA.events);
            Assert.True(GameManager.Instance.IsPlayerLoginFailed());
        }
        // The scores server ignores the fetch that ends the login.
        string ignored = Play.TempDir();
        using (Session session = new Session(ignored, WriteProfile(ignored, ""))) {
            SelsarenScoresApi.Instance.appKey = "wrong";
            Login(session);
            // The login must not be left in progress: the ignored fetch has to end it as failed.
            Assert.False(GameManager.Instance.IsPlayerLoggingIn());
            Assert.True(GameManager.Instance.IsPlayerLoginFailed());
        }
    }
}
