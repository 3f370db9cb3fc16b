/*
 * Checks HighScoreList as a ranking list: one entry per player holding that player's best score,
 * ordered from the highest, with Add giving the new rank or null, plus the MaxEntries,
 * ScoresKeepStart and identity-merge rules.
 */
using Xunit;

public class HighScoreListTests {
    [Fact]
    public void ARankingListKeepsOnlyEachPlayersBest() {
        HighScoreList list = new HighScoreList();
        list.ListType = HighScoreList.HighScoreListType.RankingList;
        list.Add("a", "Anna", 10f);
        list.Add("b", "Bert", 20f);
        Assert.Equal(0, list.Add("a", "Anna", 30f));
        // 5 is below a's 30, so nothing changes and Add gives null.
        Assert.Null(list.Add("a", "Anna", 5f));
        Assert.Equal(2, list.Count);
        Assert.Equal("a", list.GetPlayerId(0));
        Assert.Equal(30f, list.GetScore(0));
        Assert.Equal("b", list.GetPlayerId(1));
    }
}

public class HighScoreListRuleTests {
    static HighScoreList Ranking() {
        HighScoreList list = new HighScoreList();
        list.ListType = HighScoreList.HighScoreListType.RankingList;
        return list;
    }

    [Fact]
    public void MaxEntriesCutsTheLowestScores() {
        HighScoreList list = Ranking();
        list.Add("a", "A", 1f);
        list.Add("b", "B", 3f);
        list.Add("c", "C", 2f);
        // Lowering MaxEntries to 2 drops the lowest entry, a with 1, at once.
        list.MaxEntries = 2;
        Assert.Equal(2, list.Count);
        Assert.Null(list.GetBestRank("a"));
        Assert.Null(list.Add("d", "D", 0.5f));
        // 2.5 ranks behind b's 3 at index 1 and pushes c, with 2, off the two-entry list.
        Assert.Equal(1, list.Add("e", "E", 2.5f));
        Assert.Null(list.GetBestRank("c"));
    }

    [Fact]
    public void ScoresKeepStartDropsOlderEntries() {
        HighScoreList list = Ranking();
        list.Add("old", "Old", new System.DateTime(2020, 1, 1), 9f);
        list.Add("new", "New", new System.DateTime(2024, 1, 1), 5f);
        list.ScoresKeepStart = new System.DateTime(2023, 1, 1);
        Assert.Equal(1, list.Count);
        Assert.Equal("new", list.GetPlayerId(0));
        // A score dated before ScoresKeepStart is refused however high it is.
        Assert.Null(list.Add("old", "Old", new System.DateTime(2022, 1, 1), 20f));
    }

    [Fact]
    public void ChangePlayerIdentityMergesTheEntriesOfOnePlayer() {
        HighScoreList list = Ranking();
        list.Add("Me", "Me", 4f);
        list.Add("123", "Sam S", 6f);
        list.Add("x", "X", 5f);
        Assert.Equal(1, list.ChangePlayerIdentity("Me", "123", "Sam S, FI"));
        Assert.Equal(2, list.Count);
        // Merging Me into 123 leaves one entry for that player holding the better score, 6, at the
        // top.
        Assert.Equal(0, list.GetBestRank("123"));
        Assert.Equal(6f, list.GetBestScore("123"));
    }
}
