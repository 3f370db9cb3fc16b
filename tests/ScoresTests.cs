/*
 * Tests the online score flow, partly by playing sessions through the Play helpers and partly by
 * calling the scores API directly. The first test runs two sessions in turn. They have separate
 * save dirs but share one scores file, so a best posted by a logged-in player in the first session
 * is what a logged-out player fetches in the second. The other tests check three things: an
 * ignored fetch leaves the world top unfetched, requests with an empty app version or app id
 * return null, and updates and fetches drop zero scores and malformed entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ScoresTests {
    /// <summary>
    /// Creates the directory first because File.Copy needs its target folder. The sample profile is
    /// then copied in, overwriting any earlier copy, and the returned path is what Session takes as
    /// its profile argument.
    /// </summary>
    static string Profile(string dir) {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, "profile.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "profile.sample.json"), path, true);
        return path;
    }

    [Fact]
    public void ALoggedInBestIsSyncedAndAnotherPlayersFetchShowsIt() {
        // The scores file gets its own temp dir and is passed to both sessions, so it survives the
        // first session and is the only link between the two players.
        string scores = Path.Combine(Play.TempDir(), "scores.json");
        string dir = Play.TempDir();
        float best;
        // Both sessions run under CommaLocale, and string.Format uses the current culture, so the
        // expected score texts below are built with a decimal comma just like the game's.
        using (new CommaLocale())
        using (Session session = new Session(dir, Profile(dir), scores)) {
            Play.Throw(session);
            best = Score.Instance.score;
            session.Execute("send ResultWindow ShowLeaderBoards");
            session.Execute("wait 1");
            // Logs in from the scores window, and the assert confirms the login before the first
            // session closes.
            session.Execute("send ScoresWindow Login");
            session.Execute("wait 1");
            Assert.True(GameManager.Instance.IsPlayerLoggedIn());
        }
        using (new CommaLocale())
        using (Session session = new Session(Play.TempDir(), null, scores)) {
            session.Execute("wait 0.5");
            GameManager gm = GameManager.Instance;
            Assert.True(gm.worldTopFetched);
            Assert.Equal("Sample T, FI", gm.WorldAlltimeTop.GetName(0));
            // The first player's best must head the daily list, compared to two decimals.
            Assert.Equal(best, gm.WorldDailyTop.GetScore(0).Value, 2);

            Play.Throw(session);
            float mine = Score.Instance.score;
            session.Execute("send ResultWindow ShowLeaderBoards");
            session.Execute("wait 1.5");
            Assert.Equal("Daily World Top", Play.Text("Header"));
            List<MenuHighScoreListEntry> rows = Session.Find("ScoresWindow").GetComponentInChildren<MenuHighScoreList>().entries;
            // The two rows are the first player's synced best and this player's own result.
            Assert.Equal(2, rows.Count);
            // The own row may carry its name in either the plain or the friend name text, so both
            // are checked.
            MenuHighScoreListEntry me = rows.Find(r => r.nameText.text == "Me (Invisible)" || r.nameTextFriend.text == "Me (Invisible)");
            MenuHighScoreListEntry other = rows.Find(r => r != me);
            Assert.Equal("Sample T", other.nameText.text);
            Assert.Equal(string.Format("{0:0.00}", best), other.scoreText.text);
            Assert.True(other.countryFlagRenderer.gameObject.activeSelf);
            // If this throw beat the first, the own rank is "1"; for example, mine 52.1 against
            // best 48.3 gives "1", while a tie or a lower throw gives "2".
            Assert.Equal(mine > best ? "1" : "2", me.rankingTextFriend.text);

            // The friends list needs a login, and this player is logged out, so the login prompt
            // shows instead.
            session.Execute("send ScoresWindow ToggleHighscoreList");
            session.Execute("wait 1");
            Assert.Equal("Friends Top", Play.Text("Header"));
            Assert.Equal("Login to see how your friends throw", Play.Text("LoginInfo"));
            Assert.Empty(Engine.exceptions);
        }
    }

    [Fact]
    public void AWrongAppKeyIsIgnoredAndTheResultKeepsFetching() {
        using (Session session = new Session(Play.TempDir())) {
            // The key is changed after start-up. The server then ignores the fetch, the warning is
            // logged, and the world top text stays on its fetching placeholder.
            SelsarenScoresApi.Instance.appKey = "wrong";
            Play.Throw(session);
            Assert.Contains("Warning: GameManager::GetScoresFromServer - server ignored our score fetch request", Engine.log);
            Assert.False(GameManager.Instance.worldTopFetched);
            Assert.Equal("Fetching World Top ...", Play.Text("WorldTop"));
        }
    }

    [Fact]
    public void TheApiRefusesRequestsItCannotMake() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.1");
            SelsarenScoresApi api = SelsarenScoresApi.Instance;
            List<SelsarenScoreInfo> one = new List<SelsarenScoreInfo> { new SelsarenScoreInfo { scoreType = "alltime", playerId = "p", score = 1 } };
            // An empty score list returns null even while app version and id are still set.
            Assert.Null(api.UpdateScores(new List<SelsarenScoreInfo>()));
            api.appVersion = "";
            Assert.Null(api.UpdateScores(one));
            Assert.Null(api.GetScores(new List<SelsarenScoresRequestFilter>()));
            // The version is restored before the app id is cleared, so this pair tests the app id
            // check on its own.
            api.appVersion = "1";
            api.appId = "";
            Assert.Null(api.UpdateScores(one));
            Assert.Null(api.GetScores(new List<SelsarenScoresRequestFilter>()));
        }
    }

    [Fact]
    public void AnUpdateSkipsAScoreThatIsZeroAndAFetchSkipsBrokenEntries() {
        using (Session session = new Session(Play.TempDir())) {
            session.Execute("wait 0.1");
            SelsarenScoresApi api = SelsarenScoresApi.Instance;
            // The first entry's score is left at its default of zero, so the update skips it and
            // only "kept" is fetched back.
            SelsarenScoresUpdateRequest update = api.UpdateScores(new List<SelsarenScoreInfo> {
                new SelsarenScoreInfo { scoreType = "friendtop", playerId = "zero" },
                new SelsarenScoreInfo { scoreType = "friendtop", playerId = "kept", score = 12.5f, appData = "Kept K" }
            });
            Assert.True(string.IsNullOrEmpty(update.GetWWWRequest().error));
            SelsarenScoresRequestFilter filter = new SelsarenScoresRequestFilter();
            filter.AddScoreTypeConstraint("friendtop");
            List<SelsarenScoreInfo> fetched = api.GetScores(new List<SelsarenScoresRequestFilter> { filter }).GetScores();
            Assert.Equal(new[] { "kept" }, fetched.ConvertAll(s => s.playerId));
            Assert.Equal(12.5f, fetched[0].score);

            // A second fetch has its response text replaced before GetScores parses it. The entry
            // with no pid and the one whose score "many" is not a number are dropped, which leaves
            // only "y".
            SelsarenScoresFetchRequest broken = api.GetScores(new List<SelsarenScoresRequestFilter> { filter });
            broken.GetWWWRequest().text = "{\"tsc\":10,\"scores\":{\"friendtop\":[{\"s\":\"3\"},{\"pid\":\"x\",\"s\":\"many\"},{\"pid\":\"y\",\"s\":\"4.5\"}]}}";
            Assert.Equal(new[] { "y" }, broken.GetScores().ConvertAll(s => s.playerId));
        }
    }
}
